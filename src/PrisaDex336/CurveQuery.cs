/*
 * Reads the curve numbers assigned to inputs. The single-channel path validates the channel, sends
 * "INCRV? channel" and parses the integer reply, wrapping any parse failure in
 * InstrumentCommunicationException. The multi-channel path joins one query per input into one
 * round trip. For example, inputs A and B give "INCRV? A;INCRV? B", and the reply "1;21" gives 1
 * and 21. If the reply has a different number of parts, or any part fails to parse, it throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;

namespace PrisaDex.PrisaDex336
{
	public class CurveQuery : ICurveQuery
	{
		private readonly ICommunicator communicator;
		private readonly IInputChannelValidator inputChannelValidator;
		private readonly ILogger logger;

		public CurveQuery(ICommunicator communicator, IInputChannelValidator inputChannelValidator, ILogger logger)
		{
			this.communicator = communicator;
			this.inputChannelValidator = inputChannelValidator;
			this.logger = logger;
		}

		/// <summary>
		/// Only overflow, null and format errors are wrapped. The validator's
		/// ArgumentOutOfRangeException for a bad channel reaches the caller as it is.
		/// </summary>
		public int QueryCurveNumber(string inputChannel)
		{
			var msg = "Parse error on QueryCurveNumber() response.";

			try
			{
				return DoQueryCurveNumber(inputChannel);
			}
			catch (OverflowException ex)
			{
				logger.Fatal(msg);
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg, ex);
			}
			catch (ArgumentNullException ex)
			{
				logger.Fatal(msg);
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg, ex);
			}
			catch (FormatException ex)
			{
				logger.Fatal(msg);
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg, ex);
			}
		}

		public IEnumerable<int> QueryCurveNumbers(IReadOnlyCollection<string> inputs)
		{
			// These channels are not validated before they are sent.
			var queryCommand = inputs.Aggregate(string.Empty, (current, input) => current + "INCRV? " + input + ";");
			// Removes the trailing separator. An empty inputs collection sends an empty query, and
			// its one-part reply then fails the count check.
			queryCommand = queryCommand.TrimEnd(";".ToCharArray());

			var response = communicator.Query(queryCommand);
			var responses = response.Split(";".ToCharArray());
			if (responses.Length != inputs.Count)
			{
				var msg = $"Unexpected number of returned responses. Query = '{queryCommand}', response = '{response}'.";
				logger.Fatal(msg);
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg);
			}

			var curveNumbers = new Collection<int>();
			foreach (var responseItem in responses)
			{
				var parseResult = int.TryParse(responseItem, out var curveNumber);
				if (parseResult)
				{
					curveNumbers.Add(curveNumber);
				}
				else
				{
					var msg = $"Parse error occurred. Query = '{queryCommand}', response = '{response}'.";
					logger.Fatal(msg);
					throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg);
				}
			}

			return curveNumbers;
		}

		/// <summary>
		/// int.Parse throws the FormatException, OverflowException or ArgumentNullException that
		/// QueryCurveNumber wraps.
		/// </summary>
		private int DoQueryCurveNumber(string inputChannel)
		{
			inputChannelValidator.ThrowIfInvalid(inputChannel);
			var query = "INCRV? " + inputChannel;
			var response = communicator.Query(query);
			return int.Parse(response);
		}
	}
}
