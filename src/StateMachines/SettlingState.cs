/*
 * Settling state tied to one loop's settle detector. SetKey fetches that detector and subscribes
 * to its settled event. Each entry saves the setpoint, mode and rate and starts the detector.
 * Every request that leaves Settling stops the detector first. The settled event moves to Settled,
 * carrying the detector's event arguments on the transition. Pause hands the saved values to
 * Paused, so Resume returns here and entry starts detection again. Dispose removes the
 * subscription.
 */
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class SettlingState : State, ISettlingState, IRequiresKey
    {
        private readonly ISettleDetectors settleDetectors;
        private ISettleDetector settleDetector;
        /// <summary>
        /// These three are not used while settling. They are kept only to hand to Paused, so a
        /// resumed Settling still carries the ramp's target.
        /// </summary>
        private double setpoint;
        private TemperatureRampMode temperatureRampMode;
        private double rampRateInDegreesPerMinute;
        private bool disposed;

        public SettlingState(ISettleDetectors settleDetectors)
        {
            this.settleDetectors = settleDetectors;
            ControlState = TemperatureControlState.Settling;
        }

        public void SetKey(string key)
        {
            // Must run before any entry, request or Dispose, since all of them use settleDetector.
            settleDetector = settleDetectors[key];
            settleDetector.TemperatureSettled += SettleDetector_TemperatureSettled;
        }

        public override void ExecuteEntryAction(StateTransition stateTransition)
        {
            setpoint = stateTransition.Setpoint;
            temperatureRampMode = stateTransition.RampMode;
            rampRateInDegreesPerMinute = stateTransition.RampRateInDegreesPerMinute;
            settleDetector.Start();
        }

        public override void TurnOff()
        {
            // The detector is stopped on every exit so that it does not keep running while another
            // state is current.
            settleDetector.Stop();
            var stateTransition = new StateTransition(TemperatureControlState.Settling, TemperatureControlState.Off);
            StateController.GoToNextState(stateTransition);
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRate, bool isDataAcquisitionInProgress)
        {
            settleDetector.Stop();
            // A new ramp leaves settling at once. The saved values are dropped in favour of the
            // new ones.
            var stateTransition = new StateTransition(TemperatureControlState.Settling, TemperatureControlState.Ramping, destinationSetpoint,
                rampMode, rampRate, isDataAcquisitionInProgress);
            StateController.GoToNextState(stateTransition);
        }

        public override void Pause()
        {
            settleDetector.Stop();
            var stateTransition = new StateTransition(TemperatureControlState.Settling, TemperatureControlState.Paused, setpoint,
                temperatureRampMode, rampRateInDegreesPerMinute);
            StateController.GoToNextState(stateTransition);
        }

        public override void Stop()
        {
            settleDetector.Stop();
            var stateTransition = new StateTransition(TemperatureControlState.Settling, TemperatureControlState.Settled);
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
                settleDetector.TemperatureSettled -= SettleDetector_TemperatureSettled;
                disposed = true;
            }
        }

        private void SettleDetector_TemperatureSettled(object sender, TemperatureSettledEventArgs e)
        {
            // This transition carries the detector's event arguments rather than ramp parameters;
            // the settled transitions from Stop carry neither.
            var stateTransition = new StateTransition(TemperatureControlState.Settling, TemperatureControlState.Settled, e);
            StateController.GoToNextState(stateTransition);
        }
    }
}
