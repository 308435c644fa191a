using System;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.PrisaDex336
{
    /// <summary>
    /// Represents an OUTMODE? query command reader for PrisaDex 336/419 device.
    /// </summary>
    public class OutModeQuery : IOutModeQuery
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly OptionCard optionCard;
        private readonly ILogger logger;

        /// <summary>
        /// Creates a new PrisaDex.PrisaDex336.OutModeQuery instance.
        /// </summary>
        /// <param name="communicator">Communicator to communicate with PrisaDex 336/419 through.</param>
        /// <param name="outputChannelValidator"></param>
        /// <param name="optionCard">OptionCard used to determine InputChannel type and binary number.</param>
        /// <param name="logger">PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger used to write logs.</param>
        public OutModeQuery(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, OptionCard optionCard, ILogger logger)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.optionCard = optionCard;
            this.logger = logger;
        }

        /// <summary>
        /// Sends OUTMODE? query command to PrisaDex 336/419 device and translates the received response.
        /// </summary>
        /// <param name="outputChannel">Output to query.</param>
        /// <exception cref="InstrumentCommunicationException">Throws when parsing the received response failed.</exception>
        /// <returns>PrisaDex.PrisaDex336.OutputModeParams containing the parsed content.</returns>
        public OutputModeParams QueryOutputMode(string outputChannel)
        {
            const string errorMessage = "Parse error on QueryOutputMode() response.";
            try
            {
                return DoQueryOutputMode(outputChannel);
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
            catch (IndexOutOfRangeException exception)
            {
                logger.Fatal(errorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, errorMessage, exception);
            }
        }

        private OutputModeParams DoQueryOutputMode(string outputChannel)
        {
            outputChannelValidator.ThrowIfInvalid(outputChannel);

            const string outputModeQueryCommand = "OUTMODE? ";
            string command = outputModeQueryCommand + outputChannel;

            string[] response = communicator.Query(command).Split(',');

            // The OUTMODE? reply is mode,input,powerup. The numeric input code is read back as a
            // letter using the enum for the installed option card, because the Scanner card
            // numbers its inputs differently.
            int integerInputChannel = int.Parse(response[1]);
            string stringInputChannel = optionCard == OptionCard.Scanner ? ((InputChannelWithScannerOptionCard)integerInputChannel).ToString() :
                                                                           ((InputChannel)integerInputChannel).ToString();

            // These casts are not range-checked. A missing field throws IndexOutOfRangeException,
            // which QueryOutputMode wraps like the other parse errors.
            var outputMode = (OutputMode)int.Parse(response[0]);
            var isClosedLoopControl = response[2].FromScpi();

            return new OutputModeParams(outputMode, stringInputChannel, isClosedLoopControl);
        }
    }
}
