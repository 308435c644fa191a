/*
 * Reads an output channel's setpoint by validating the channel, sending "SETP? " plus the channel
 * through the communicator's Query and parsing the reply as a double. Parse failures are logged as
 * fatal and rethrown as InstrumentCommunicationException tagged with the communicator's instrument
 * signature.
 */
using System;
using System.Globalization;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
    public class SetpointQuery : ISetpointQuery
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly ILogger logger;

        public SetpointQuery(ICommunicator communicator,
            IOutputChannelValidator outputChannelValidator, ILogger logger)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.logger = logger;
        }

        /// <summary>
        /// Any OverflowException, ArgumentNullException or FormatException from DoQuerySetpoint,
        /// including one raised by the channel validator, gets the same log and wrapping; other
        /// exception types pass through unchanged.
        /// </summary>
        public double QuerySetpoint(string outputChannel)
        {
            try
            {
                return DoQuerySetpoint(outputChannel);
            }
            catch (OverflowException exception)
            {
                logger.Fatal("Parse error on QuerySetpoint() response.");
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", exception);
            }
            catch (ArgumentNullException exception)
            {
                logger.Fatal("Parse error on QuerySetpoint() response.");
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", exception);
            }
            catch (FormatException exception)
            {
                logger.Fatal("Parse error on QuerySetpoint() response.");
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", exception);
            }
        }

        private double DoQuerySetpoint(string outputChannel)
        {
            outputChannelValidator.ThrowIfInvalid(outputChannel);

            string queryCommand = "SETP? " + outputChannel;
            // Example: a reply of 25.5 returns 25.5, while an empty reply, as the simulated
            // communicator's Read gives when nothing is queued, raises FormatException and so the
            // wrapped error.
            string queryResponse = communicator.Query(queryCommand);

            // The instrument always replies with a decimal point, so the reply is read in the
            // invariant culture whatever the machine's culture.
            return double.Parse(queryResponse, CultureInfo.InvariantCulture);
        }
    }
}
