using PrisaDex.MLInfrastructure.Enums;
using TemperatureMonitor = PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    public class TurnOffHeaterUtility : ITurnOffHeaterUtility
    {
        #region Constructor

        public TurnOffHeaterUtility(ILoopController loopController, IOutputChannelValidator outputChannelValidator, 
            IRangeCommand rangeCommand, IRampCommand rampCommand)
        {
            this.loopController = loopController;
            this.outputChannelValidator = outputChannelValidator;
            this.rangeCommand = rangeCommand;
            this.rampCommand = rampCommand;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Turn off the heater.
        /// There are four output channels.
        /// If accessKeyOrOutputChannel is not passed or corresponds to an access key, the active loop is turned off (current behaviour).
        /// If the output channel is passed, bypass the current behaviour and stop the ramp and change the range to 0.
        /// </summary>
        /// <param name="accessKeyOrOutputChannel">The access key or output channel.</param>
        public void TurnOffHeater(string accessKeyOrOutputChannel = null)
        {
            // Both a null or empty value and the active loop's own access key turn off the active
            // loop through its controller.
            if (string.IsNullOrEmpty(accessKeyOrOutputChannel) || loopController.AccessKey == accessKeyOrOutputChannel)
            {
                loopController.TurnOff();
            }
            else
            {
                // Any other value must be a valid output channel, or an exception is thrown before
                // any command is sent.
                outputChannelValidator.ThrowIfInvalid(accessKeyOrOutputChannel);
                StopRampAndChangeRangeToZero(accessKeyOrOutputChannel);
            }
        }

        /// <summary>
        /// Turn off all the heaters.
        /// </summary>
        public void TurnOffAllHeaters()
        {
            // Handle turning off heater for the current loop.
            loopController.TurnOff();

            // The device has four outputs; this list must match the channels that the validator
            // accepts.
            var outputChannels = new[] { "1", "2", "3", "4" };

            // Handle turning off heater for the unused loops.
            foreach (var channel in outputChannels)
            {
                // The active loop's output was already turned off through the controller above, so
                // it is skipped here to avoid sending direct commands to it.
                if (channel != loopController.Loop.Output.Channel)
                {
                    StopRampAndChangeRangeToZero(channel);
                }
            }
        }
        #endregion

        #region Private Methods

        private void StopRampAndChangeRangeToZero(string outputChannel)
        {
            // The ramp is stopped before the range is set to 0, so a running ramp cannot drive the
            // setpoint again after the heater is off.
            rampCommand.SetRamp(outputChannel, OnOff.Off, 0.0);
            rangeCommand.SetOutputRange(outputChannel, 0);
        }

        #endregion

        #region Private fields

        private readonly ILoopController loopController;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly IRangeCommand rangeCommand;
        private readonly IRampCommand rampCommand;
        #endregion
    }
}
