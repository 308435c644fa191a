/*
 * Reads an input channel's temperature by validating the channel, sending "KRDG? " plus the
 * channel, parsing the reply as a kelvin value and converting it to the caller's preferred units.
 * Parse failures are logged as fatal and rethrown as InstrumentCommunicationException carrying the
 * instrument signature and the original exception.
 */
using System;
using System.Globalization;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
    public class TemperatureQuery : ITemperatureQuery
    {
        /// <summary>
        /// The reply to the reading command is always treated as kelvin; DoQueryTemperature
        /// converts from this to whatever unit is asked for.
        /// </summary>
        private const TemperatureUnits ReadingUnits = TemperatureUnits.K;

        private readonly ICommunicator communicator;
        private readonly IInputChannelValidator inputChannelValidator;
        private readonly ILogger logger;

        public TemperatureQuery(ICommunicator communicator,
            IInputChannelValidator inputChannelValidator, ILogger logger)
        {
            this.communicator = communicator;
            this.inputChannelValidator = inputChannelValidator;
            this.logger = logger;
        }

        public double QueryTemperature(string inputChannel, TemperatureUnits preferredUnits)
        {
            const string logMessage = "Parse error on QueryTemperature response.";
            // One message serves all three caught types; an OverflowException,
            // ArgumentNullException or FormatException thrown by the validator is wrapped the same
            // way, and other types pass through.
            try
            {
                return DoQueryTemperature(inputChannel, preferredUnits);
            }
            catch (OverflowException exception)
            {
                logger.Fatal(logMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, logMessage, exception);
            }
            catch (ArgumentNullException exception)
            {
                logger.Fatal(logMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, logMessage, exception);
            }
            catch (FormatException exception)
            {
                logger.Fatal(logMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, logMessage, exception);
            }
        }

        private double DoQueryTemperature(string inputChannel, TemperatureUnits preferredUnits)
        {
            inputChannelValidator.ThrowIfInvalid(inputChannel);

            var queryCommand = "KRDG? " + inputChannel;
            // A null reply raises ArgumentNullException and an empty or non-numeric one
            // FormatException, both ending in the wrapped error above.
            var queryResponse = communicator.Query(queryCommand);

            // The reply has a decimal point, so it is read in the invariant culture whatever the
            // machine's culture.
            var temperatureReading = double.Parse(queryResponse, CultureInfo.InvariantCulture);
            return ReadingUnits.ConvertTo(preferredUnits, temperatureReading);
        }
    }
}
