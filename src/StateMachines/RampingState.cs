/*
 * Ramping state tied to one loop's ramp controller. SetKey fetches that controller and subscribes
 * to its ramp-done event. Each entry saves the transition's setpoint, mode and rate and starts a
 * ramp with them. Every request that leaves Ramping first stops the ramp, then moves to Off,
 * Paused, Settled or a fresh Ramping. When the controller reports completion, the saved values are
 * handed on to Waiting, just as Pause hands them to Paused for Resume. Dispose removes the event
 * subscription.
 */
using System;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Drives one loop's ramp controller and moves to Waiting when the ramp finishes.
    /// </summary>
    public class RampingState : State, IRampingState, IRequiresKey
    {
        private readonly IRampControllers rampControllers;
        /// <summary>
        /// These three are copied from the entry transition only so that Pause and the ramp-done
        /// handler can pass them on. StartRamp's new values arrive through the next entry instead.
        /// </summary>
        private double setpoint;
        private TemperatureRampMode temperatureRampMode;
        private double rampRateInDegreesPerMinute;
        /// <summary>
        /// Assigned in SetKey. The entry action, every request, the event handler and Dispose all
        /// use it, so SetKey must run first.
        /// </summary>
        private IRampController rampController;
        private bool disposed;

        public RampingState(IRampControllers rampControllers)
        {
            this.rampControllers = rampControllers;
            ControlState = TemperatureControlState.Ramping;
        }

        public void SetKey(string key)
        {
            rampController = rampControllers[key];
            rampController.SetpointRampDone += RampController_SetpointRampDone;
        }

        public override void ExecuteEntryAction(StateTransition stateTransition)
        {
            setpoint = stateTransition.Setpoint;
            temperatureRampMode = stateTransition.RampMode;
            rampRateInDegreesPerMinute = stateTransition.RampRateInDegreesPerMinute;
            rampController.StartRamp(setpoint, temperatureRampMode, rampRateInDegreesPerMinute, stateTransition.IsDataAcquisitionInProgress);
        }

        public override void TurnOff()
        {
            rampController.StopRamp();
            var stateTransition = new StateTransition(TemperatureControlState.Ramping, TemperatureControlState.Off);
            StateController.GoToNextState(stateTransition);
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRate, bool isDataAcquisitionInProgress)
        {
            // Ramping to Ramping re-enters this same state. The current ramp is stopped before the
            // entry action starts the new one with the new target.
            rampController.StopRamp();
            var stateTransition = new StateTransition(TemperatureControlState.Ramping, TemperatureControlState.Ramping, destinationSetpoint,
                rampMode, rampRate, isDataAcquisitionInProgress);
            StateController.GoToNextState(stateTransition);
        }

        public override void Pause()
        {
            rampController.StopRamp();
            // The current target travels into Paused so that Resume can restart this ramp.
            var stateTransition = new StateTransition(TemperatureControlState.Ramping, TemperatureControlState.Paused, setpoint, 
                temperatureRampMode, rampRateInDegreesPerMinute);
            StateController.GoToNextState(stateTransition);
        }

        public override void Stop()
        {
            rampController.StopRamp();
            var stateTransition = new StateTransition(TemperatureControlState.Ramping, TemperatureControlState.Settled);
            StateController.GoToNextState(stateTransition);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // disposed is set only when disposing is true, so a call with false still leaves a
            // later Dispose(true) free to unsubscribe.
            if (disposing)
            {
                rampController.SetpointRampDone -= RampController_SetpointRampDone;
                disposed = true;
            }
        }

        private void RampController_SetpointRampDone(object sender, EventArgs e)
        {
            // The event arguments are ignored; the setpoint, mode and rate saved at entry go on to
            // Waiting.
            var stateTransition = new StateTransition(TemperatureControlState.Ramping, TemperatureControlState.Waiting, setpoint, 
                temperatureRampMode, rampRateInDegreesPerMinute);
            StateController.GoToNextState(stateTransition);
        }
    }
}
