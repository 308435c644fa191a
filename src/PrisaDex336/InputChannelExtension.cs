/*
 * Converts an input channel name to the integer value of the matching enum for the given option
 * card. Scanner cards use InputChannelWithScannerOptionCard, and None, Thermocouple and
 * Capacitance use InputChannel. A name that does not parse, or that parses to None, throws
 * InvalidInstrumentConfigurationException.
 */
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
	public static class InputChannelExtension
	{
		public static int ToIntegerInputChannel(this string inputChannel, OptionCard optionCard)
		{
			switch (optionCard)
			{
				case OptionCard.None:
				case OptionCard.Thermocouple:
				case OptionCard.Capacitance:
					{
						var isChannelAvailable = InputChannel.TryParse(inputChannel, out InputChannel channel);
						// None is rejected even though it parses. Enum parsing also accepts
						// numeric strings, which then pass if they are not None.
						if (isChannelAvailable && channel != InputChannel.None)
						{
							return (int)channel;
						}

						throw new InvalidInstrumentConfigurationException("PrisaDex336", "Invalid input channel '" + inputChannel + "'.");
					}

				case OptionCard.Scanner:
					{
						var isChannelAvailable = InputChannelWithScannerOptionCard.TryParse(inputChannel, out InputChannelWithScannerOptionCard channel);
						if (isChannelAvailable && channel != InputChannelWithScannerOptionCard.None)
						{
							return (int)channel;
						}

						throw new InvalidInstrumentConfigurationException("PrisaDex336", "Invalid input channel '" + inputChannel + "' with the scanner card option.");
					}
			}

			// Reached only for option card values that the switch does not list.
			throw new InvalidInstrumentConfigurationException("PrisaDex336", "Invalid input channel '" + inputChannel + "'.");
		}
	}
}
