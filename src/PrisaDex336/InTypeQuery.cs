using System;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.PrisaDex336
{
    /// <summary>
    /// Represents an INTYPE? query command reader for PrisaDex 336/419 device
    /// </summary>
    public class InTypeQuery : IInTypeQuery
    {
        private readonly ICommunicator communicator;
        private readonly InputChannelValidator inputChannelValidator;
        private readonly ILogger logger;

        /// <summary>
        /// Creates new PrisaDex.PrisaDex336.InTypeQuery instance.
        /// </summary>
        /// <param name="communicator">Communicator to communicate with PrisaDex 336/419 through.</param>
        /// <param name="inputChannelValidator"></param>
        /// <param name="logger">PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger used to write logs.</param>
        public InTypeQuery(ICommunicator communicator, InputChannelValidator inputChannelValidator, ILogger logger)
        {
            this.communicator = communicator;
            this.inputChannelValidator = inputChannelValidator;
            this.logger = logger;
        }

        /// <summary>
        /// Sends the INTYPE? query command and translates the received response.
        /// </summary>
        /// <param name="inputChannel">Input to query.</param>
        /// <returns>Input containing the parsed content.</returns>
        /// <exception cref="InstrumentCommunicationException">Throws when parsing the INTYPE? query response failed.</exception>
        public Input QueryInType(string inputChannel)
        {
            // Each of the three handlers below wraps a parse failure into an
            // InstrumentCommunicationException carrying the instrument signature, so callers only
            // need to catch one type. Other exceptions, such as the ArgumentOutOfRangeException
            // from the channel validator, pass through unwrapped.
            const string errorMessage = "Parse error on QueryInType() response.";
            try
            {
                return DoQueryInType(inputChannel);
            }
            catch (OverflowException exception)
            {
                logger.Fatal(errorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, errorMessage, exception);
            }
            catch (ArgumentNullException exception)
            {
                logger.Fatal(errorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, errorMessage, exception);
            }
            catch (FormatException exception)
            {
                logger.Fatal(errorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, errorMessage, exception);
            }
        }

        private Input DoQueryInType(string inputChannel)
        {
            // Validation runs inside the try block, but the exception it throws is not one of the
            // three caught types, so it reaches the caller unchanged.
            inputChannelValidator.ThrowIfInvalid(inputChannel);

            const string inTypeQueryCommand = "INTYPE? ";
            string commandToSend = inTypeQueryCommand + inputChannel;

            // The reply is expected to hold at least five comma-separated fields. A shorter reply
            // makes the index below throw IndexOutOfRangeException, which the handlers in
            // QueryInType do not catch.
            string[] response = communicator.Query(commandToSend).Split(',');

            // Field order is type, autorange, range, compensation, units. The SensorType cast is
            // not range-checked, so an unknown code becomes its number as a string, for example
            // "7".
            return new Input
            {
                Channel = inputChannel,
                SensorType = ((SensorType)int.Parse(response[0])).ToString(),
                AutoRange = response[1].FromScpi(),
                ManualRange = int.Parse(response[2]),
                Compensation = response[3].FromScpi(),
                PreferredUnits = (PrisaDex.MLInfrastructure.Enums.TemperatureUnits)int.Parse(response[4]),
            };
        }
    }
}
