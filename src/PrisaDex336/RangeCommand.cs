namespace PrisaDex.PrisaDex336
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;

    /// <summary>
    /// Sends the command to configure the heater range.
    /// </summary>
    public class RangeCommand : IRangeCommand
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly INumberRangeValidator numberRangeValidator;

        /// <summary>
        /// Creates a new instance of the <see cref="RangeCommand"/> class.
        /// </summary>
        /// <param name="communicator">The communicator.</param>
        /// <param name="outputChannelValidator">The output channel validator.</param>
        /// <param name="numberRangeValidator">The number range validator.</param>
        public RangeCommand(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, INumberRangeValidator numberRangeValidator)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.numberRangeValidator = numberRangeValidator;
        }

        /// <summary>
        /// Sets the heater range for the given output channel.
        /// </summary>
        /// <param name="outputChannel">The output channel (1, 2, 3, or 4).</param>
        /// <param name="heaterRange">The heater range.</param>
        public void SetOutputRange(string outputChannel, int heaterRange)
        {
            string scpi = GetRangeCommand(outputChannel, heaterRange);

            this.communicator.Write(scpi);
        }

        /// <summary>
        /// Gets the SCPI command to send to the device.
        /// </summary>
        /// <param name="outputChannel">The output channel (1, 2, 3, or 4).</param>
        /// <param name="heaterRange">The heater range.</param>
        /// <returns>The SCPI command.</returns>
        public string GetRangeCommand(string outputChannel, int heaterRange)
        {
            this.outputChannelValidator.ThrowIfInvalid(outputChannel);
            this.ValidateHeaterRangeAndThrowIfInvalid(outputChannel, heaterRange);

            string scpi = $"RANGE {outputChannel},{heaterRange}";

            return scpi;
        }

        /// <summary>
        /// Sets the heater range of all four outputs to off.
        /// </summary>
        public void TurnOffAllOutputs()
        {
            var scpi = string.Empty;
            for (int i = 1; i <= 4; i++)
            {
                // All four outputs are turned off with one chained write, for example "RANGE
                // 1,0;RANGE 2,0;RANGE 3,0;RANGE 4,0". This avoids issuing four separate writes.
                scpi += $"RANGE {i},0;";
            }

            // The trailing ';' is removed so the chained string does not end with an empty
            // command.
            scpi = scpi.TrimEnd(";".ToCharArray());
            
            this.communicator.Write(scpi);
        }

        private void ValidateHeaterRangeAndThrowIfInvalid(string outputChannel, int heaterRange)
        {
            const int minHeaterRange = 0;

            int maxHeaterRange = 3;

            // Analog outputs 3 and 4 accept only range 0 or 1, meaning off or on. Heater outputs 1
            // and 2 accept 0 to 3.
            if (outputChannel == "3" || outputChannel == "4")
            {
                maxHeaterRange = 1;
            }
            
            this.numberRangeValidator.ThrowIfOutOfRange(heaterRange, minHeaterRange, maxHeaterRange, nameof(heaterRange));
        }
    }
}
