/*
 * Carries what one state change needs: the state being left, the state being entered, and,
 * depending on the constructor used, a target setpoint, ramp mode, ramp rate, data-acquisition
 * flag or settled-event data. Instances cannot be changed after construction. Values a constructor
 * does not set keep their defaults (0, the enum's default value, false or null), so an entry
 * action may rely only on the values its sender supplies.
 */
using MCSPlatformCommon.Drivers;
namespace PrisaDex.StateMachines
{
    public class StateTransition
    {
        public StateTransition(TemperatureControlState previousState, TemperatureControlState nextState)
        {
            this.PreviousState = previousState;
            this.NextState = nextState;
        }

        /// <summary>
        /// Used when a transition carries the ramp target, as when WaitingState moves to Paused or
        /// to Settling.
        /// </summary>
        public StateTransition(TemperatureControlState previousState, TemperatureControlState nextState, double setpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute)
            : this(previousState, nextState)
        {
            this.Setpoint = setpoint;
            this.RampMode = rampMode;
            this.RampRateInDegreesPerMinute = rampRateInDegreesPerMinute;
        }

        /// <summary>
        /// Used when a new ramp starts, as when UnknownState or WaitingState moves to Ramping.
        /// </summary>
        public StateTransition(TemperatureControlState previousState, TemperatureControlState nextState, double setpoint, 
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
            : this(previousState, nextState, setpoint, rampMode, rampRateInDegreesPerMinute)
        {
            this.IsDataAcquisitionInProgress = isDataAcquisitionInProgress;
        }

        /// <summary>
        /// Used for entering Settled with settled data; StateController raises TemperatureSettled
        /// only when this value is non-null.
        /// </summary>
        public StateTransition(TemperatureControlState previousState, TemperatureControlState nextState, TemperatureSettledEventArgs e)
            : this(previousState, nextState)
        {
            this.TemperatureSettledEventArgs = e;
        }

        public TemperatureControlState PreviousState { get; }

        public TemperatureControlState NextState { get; }

        public double Setpoint { get; }

        public TemperatureRampMode RampMode { get; }

        public double RampRateInDegreesPerMinute { get; }

        /// <summary>
        /// Temperature settled event data, to be provided by 
        /// ISettlingState when transitioning to the ISettledState, or 
        /// IPausedState when transitioning to the ISettledState.
        /// </summary>
        public TemperatureSettledEventArgs TemperatureSettledEventArgs { get; }

        public bool IsDataAcquisitionInProgress { get; }
    }
}
