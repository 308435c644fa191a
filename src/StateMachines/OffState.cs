/*
 * Off state for one loop. SetKey looks up that loop's output channel in the configured loops, and
 * every entry into Off turns the channel's ramp off at rate 0.0 and sets its output range to 0.
 * StartRamp is the only request that leaves Off: it moves to Ramping with the new setpoint, mode,
 * rate and acquisition flag. Pause, Stop and Resume use the base class's empty handlers.
 */
using PrisaDex.MLInfrastructure.Enums;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class OffState : State, IOffState, IRequiresKey
    {
        private readonly IRangeCommand rangeCommand;
        private readonly IRampCommand rampCommand;
        private readonly Loops loops;
        /// <summary>
        /// Stays null until SetKey runs, so SetKey must come before the first entry action.
        /// </summary>
        private string outputChannel;

        public OffState(ITemperatureControllerConfiguration temperatureControllerConfiguration, IRangeCommand rangeCommand, IRampCommand rampCommand)
        {
            this.rangeCommand = rangeCommand;
            this.rampCommand = rampCommand;
            loops = temperatureControllerConfiguration.Loops;
            ControlState = TemperatureControlState.Off;
        }

        public void SetKey(string key)
        {
            outputChannel = loops[key].Output.Channel;
        }

        public override void ExecuteEntryAction(StateTransition stateTransition)
        {
            // The ramp is switched off before the range is zeroed, both on the channel chosen in
            // SetKey.
            rampCommand.SetRamp(outputChannel, OnOff.Off, 0.0);
            rangeCommand.SetOutputRange(outputChannel, 0);
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            var stateTransition = new StateTransition(TemperatureControlState.Off, TemperatureControlState.Ramping, destinationSetpoint,
                rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
            StateController.GoToNextState(stateTransition);
        }
    }
}
