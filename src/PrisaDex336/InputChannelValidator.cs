/*
 * Checks input channel names against the channels the option card offers. A scanner card offers A,
 * B, C and D1–D5, and any other card offers A, B, C and D.
 */
using System;
using System.Collections.Generic;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.PrisaDex336
{
	public class InputChannelValidator : IInputChannelValidator
	{
		private readonly OptionCard optionCard;
		private readonly PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger logger;

		public InputChannelValidator(OptionCard optionCard, PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger logger)
		{
			this.optionCard = optionCard;
			this.logger = logger;
		}

		/// <summary>
		/// The list is rebuilt on every access, so callers can change the returned list without
		/// affecting later checks.
		/// </summary>
		public IList<string> AvailableChannels
		{
			get
			{
				var availableChannels = new List<string> { "A", "B", "C" };
				if (optionCard != OptionCard.Scanner)
				{
					availableChannels.Add("D");
				}
				else
				{
					availableChannels.AddRange(new List<string>
					{
						"D1",
						"D2",
						"D3",
						"D4",
						"D5"
					});
				}

				return availableChannels;
			}
		}

		public void ThrowIfInvalid(string inputChannel)
		{
			// IndexOf uses ordinal string equality, so "a" is rejected and so is null.
			if (AvailableChannels.IndexOf(inputChannel) == -1)
			{
				var msg = "'inputChannel' parameter (" + inputChannel + ") is out of range.";
				logger.Error(msg);
				throw new ArgumentOutOfRangeException(nameof(inputChannel), msg);
			}
		}
	}
}
