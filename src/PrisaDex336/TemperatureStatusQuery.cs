/*
 * Reads an input channel's sensor status by validating the channel, sending "RDGST? " plus the
 * channel, parsing the reply as an integer and mapping it to a TemperatureSensorStatus. Parse
 * failures are logged as fatal and rethrown as InstrumentCommunicationException with the
 * instrument signature.
 */
using System;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
    public class TemperatureStatusQuery : ITemperatureStatusQuery
    {
        private readonly ICommunicator communicator;
        private readonly IInputChannelValidator inputChannelValidator;
        private readonly ILogger logger;

        public TemperatureStatusQuery(ICommunicator communicator,
            IInputChannelValidator inputChannelValidator, ILogger logger)
        {
            this.communicator = communicator;
            this.inputChannelValidator = inputChannelValidator;
            this.logger = logger;
        }

        public TemperatureSensorStatus QueryStatus(string inputChannel)
        {
            // Besides a null or malformed reply, a number beyond int range such as 3000000000
            // raises OverflowException and is wrapped like the others; exceptions of other types
            // are not caught.
            const string logMessage = "Parse error on QueryStatus response.";
            try
            {
                return DoQueryStatus(inputChannel);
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

        private TemperatureSensorStatus DoQueryStatus(string inputChannel)
        {
            inputChannelValidator.ThrowIfInvalid(inputChannel);

            var queryCommand = "RDGST? " + inputChannel;
            var queryResponse = communicator.Query(queryCommand);

            // The reply is parsed with the thread's current culture, and the resulting integer
            // code goes to ToTemperatureSensorStatus for the status value.
            return int.Parse(queryResponse).ToTemperatureSensorStatus();
        }
    }
}
