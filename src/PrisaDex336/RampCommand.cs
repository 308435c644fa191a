namespace PrisaDex.PrisaDex336
{
    using System.Collections.Generic;
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using static System.FormattableString;

    /// <summary>
    /// Sends the command to configure the ramp settings.
    /// </summary>
    public class RampCommand : IRampCommand
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly INumberRangeValidator numberRangeValidator;

        /// <summary>
        /// This holds the last non-off ramp rate for each output. It starts at 0, so channels that
        /// were never ramped are skipped by TurnOnRampWithLastRampRates.
        /// </summary>
        private readonly Dictionary<string, double> currentRampRates = new Dictionary<string, double>()
        {
            { "1", 0.0 },
            { "2", 0.0 },
            { "3", 0.0 },
            { "4", 0.0 }
        };

        /// <summary>
        /// Creates a new instance of the <see cref="RampCommand"/> class.
        /// </summary>
        /// <param name="communicator">The communicator.</param>
        /// <param name="outputChannelValidator">The output channel validator.</param>
        /// <param name="numberRangeValidator">The number range validator.</param>
        public RampCommand(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, INumberRangeValidator numberRangeValidator)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.numberRangeValidator = numberRangeValidator;
        }

        /// <summary>
        /// Sets the ramp settings.
        /// </summary>
        /// <param name="outputChannel">The output channel (1, 2, 3, or 4).</param>
        /// <param name="onOff">The on/off state.</param>
        /// <param name="rampRate">The ramp rate (k/min).</param>
        public void SetRamp(string outputChannel, OnOff onOff, double rampRate = 0d)
        {
            string scpi = GetRampCommand(outputChannel, onOff, rampRate);

            if (onOff == OnOff.On)
            {
                // The rate is stored only once the command is validated, so an invalid channel or
                // an out-of-range rate is not remembered. Turning ramping off leaves the stored
                // rate as it was.
                this.currentRampRates[outputChannel] = rampRate;
            }

            this.communicator.Write(scpi);
        }

        /// <summary>
        /// Sends the ramp command for every output channel whose last ramp rate is above zero.
        /// </summary>
        public void TurnOnRampWithLastRampRates()
        {
            foreach (var rampRatePair in this.currentRampRates)
            {
                // A zero rate means "no ramp recorded" for that channel, so ramping is only
                // re-enabled for channels that had a positive rate.
                if (rampRatePair.Value > 0)
                {
                    var scpi = GetRampCommand(rampRatePair.Key, OnOff.On, rampRatePair.Value);
                    this.communicator.Write(scpi);
                }
            }
        }

        /// <summary>
        /// Gets the SCPI command to send to the device.
        /// </summary>
        /// <param name="outputChannel">The output channel (1, 2, 3, or 4).</param>
        /// <param name="onOff">The on/off state.</param>
        /// <param name="rampRate">The ramp rate (k/min).</param>
        /// <returns>The SCPI command.</returns>
        private string GetRampCommand(string outputChannel, OnOff onOff, double rampRate = 0d)
        {
            this.outputChannelValidator.ThrowIfInvalid(outputChannel);
            this.numberRangeValidator.ThrowIfOutOfRange(rampRate, 0d, 1000d, nameof(rampRate));

            // The OnOff value is cast to its integer for the command. The rate is sent with one
            // decimal after a point whatever the culture, so rates below 0.05 are sent as 0.0.
            string scpi = Invariant($"RAMP {outputChannel},{(int)onOff},{rampRate:F1}");

            return scpi;
        }
    }
}
