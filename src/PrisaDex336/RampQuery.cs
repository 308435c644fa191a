using System;
using System.Globalization;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.PrisaDex336
{
    /// <summary>
    /// Represents an RAMP? query command reader for PrisaDex 336/419 device.
    /// </summary>
    public class RampQuery : IRampQuery
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly ILogger logger;

        /// <summary>
        /// Creates a new PrisaDex.PrisaDex336.RampQuery instance.
        /// </summary>
        /// <param name="communicator">Communicator to communicate with PrisaDex 336/419 through.</param>
        /// <param name="outputChannelValidator"></param>
        /// <param name="logger">PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger used to write logs.</param>
        public RampQuery(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, ILogger logger)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.logger = logger;
        }

        /// <summary>
        /// Sends RAMP? query command to PrisaDex 336/419 device and translates the received response.
        /// </summary>
        /// <param name="outputChannel">Output to query.</param>
        /// <exception cref="InstrumentCommunicationException">Throws when parsing the received response failed.</exception>
        /// <returns>PrisaDex.PrisaDex336.Ramp containing the parsed content.</returns>
        public Ramp QueryRamp(string outputChannel)
        {
            const string errorMessage = "Parse error on QueryRamp() response.";
            try
            {
                return DoQueryRamp(outputChannel);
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

        private Ramp DoQueryRamp(string outputChannel)
        {
            // The channel validator throws ArgumentOutOfRangeException, which is not wrapped as a
            // communication error.
            outputChannelValidator.ThrowIfInvalid(outputChannel);

            const string rampQueryCommand = "RAMP? ";
            string command = rampQueryCommand + outputChannel;

            // The RAMP? reply is "onoff,rate". The rate is stored unchanged, in the device's units
            // per minute.
            var response = communicator.Query(command).Split(',');
            OnOff isOn = response[0].FromScpi() ? OnOff.On : OnOff.Off;
            double degreeKelvinPerMinute = double.Parse(response[1], CultureInfo.InvariantCulture);

            return new Ramp
            {
                OnOff = isOn,
                DegreePerMinute = degreeKelvinPerMinute
            };
        }
    }
}
