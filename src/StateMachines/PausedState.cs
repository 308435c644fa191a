/*
 * Paused state that records the transition it was entered with, so Resume can go back to where the
 * pause came from. Resume builds a transition from Paused to Ramping, Waiting or Settling, reusing
 * the saved setpoint, ramp mode and rate. It passes no data-acquisition flag. TurnOff goes to Off
 * and Stop to Settled. StartRamp begins a new ramp with fresh parameters and ignores the saved
 * transition.
 */
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class PausedState : State, IPausedState
    {
        /// <summary>
        /// Overwritten on every entry into Paused. Resume reads the previous state and the ramp
        /// parameters from it.
        /// </summary>
        private StateTransition stateTransitionAtEntry;

        public PausedState()
        {
            ControlState = TemperatureControlState.Paused;
        }

        public override void ExecuteEntryAction(StateTransition stateTransition)
        {
            stateTransitionAtEntry = stateTransition;
        }

        /// <summary>
        /// Resume does nothing when paused from any state other than Ramping, Waiting or
        /// Settling.
        /// </summary>
        public override void Resume()
        {
            switch (stateTransitionAtEntry.PreviousState)
            {
                case TemperatureControlState.Ramping:
                    // Re-entering Ramping makes RampingState's entry action call StartRamp again
                    // with the saved target. For example, a ramp to 300 at 5 degrees per minute
                    // resumes toward 300 at 5 per minute.
                    var stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Ramping, 
                        stateTransitionAtEntry.Setpoint, stateTransitionAtEntry.RampMode, stateTransitionAtEntry.RampRateInDegreesPerMinute);
                    StateController.GoToNextState(stateTransition);
                    break;
                case TemperatureControlState.Waiting:
                    // Waiting is re-entered with the same saved values that Ramping's ramp-done
                    // handler passed on.
                    stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Waiting,
                        stateTransitionAtEntry.Setpoint, stateTransitionAtEntry.RampMode, stateTransitionAtEntry.RampRateInDegreesPerMinute);
                    StateController.GoToNextState(stateTransition);
                    break;
                case TemperatureControlState.Settling:
                    // Re-entering Settling restarts detection, because SettlingState's entry
                    // action calls Start on its settle detector.
                    stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Settling,
                        stateTransitionAtEntry.Setpoint, stateTransitionAtEntry.RampMode, stateTransitionAtEntry.RampRateInDegreesPerMinute);
                    StateController.GoToNextState(stateTransition);
                    break;
            }
        }

        public override void TurnOff()
        {
            var stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Off);
            StateController.GoToNextState(stateTransition);
        }

        public override void Stop()
        {
            // Stop goes straight to Settled without detection, as Stop does from Ramping and
            // Settling.
            var stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Settled);
            StateController.GoToNextState(stateTransition);
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            // A new ramp replaces the paused one, so the saved transition plays no part here.
            var stateTransition = new StateTransition(TemperatureControlState.Paused, TemperatureControlState.Ramping, destinationSetpoint,
                rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
            StateController.GoToNextState(stateTransition);
        }
    }
}
