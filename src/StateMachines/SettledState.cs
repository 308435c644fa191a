/*
 * Settled state, reached by Stop from Ramping, Settling or Paused and by settle detection. Only
 * TurnOff, which goes to Off, and StartRamp, which begins a new ramp with the given parameters,
 * leave it. Pause, Stop and Resume fall through to the base class's empty handlers.
 */
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class SettledState : State, ISettledState
    {
        public SettledState()
        {
            ControlState = TemperatureControlState.Settled;
        }

        public override void TurnOff()
        {
            var stateTransition = new StateTransition(TemperatureControlState.Settled, TemperatureControlState.Off);
            StateController.GoToNextState(stateTransition);
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            var stateTransition = new StateTransition(TemperatureControlState.Settled, TemperatureControlState.Ramping, destinationSetpoint,
                rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
            StateController.GoToNextState(stateTransition);
        }
    }
}
