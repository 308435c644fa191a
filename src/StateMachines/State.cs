/*
 * Base class for the control states. It holds the reported control state and the controller used
 * for transitions. Each request has an empty default, so a state overrides only the requests it
 * accepts and silently ignores the rest. Dispose follows the standard pattern, with an empty hook
 * that keyed states override to remove event subscriptions.
 */
using System;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class State : IState
    {
        public TemperatureControlState ControlState { get; protected set; }

        /// <summary>
        /// Must be assigned before any request that transitions, since overrides call GoToNextState
        /// on it.
        /// </summary>
        public IStateController StateController { get; set; }

        public virtual void ExecuteEntryAction(StateTransition stateTransition) { }

        public virtual void TurnOff() { }

        public virtual void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress) { }

        public virtual void Pause() { }

        public virtual void Stop() { }

        public virtual void Resume() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
