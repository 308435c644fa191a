/*
 * Event data describing a state change: the new control state, whether it is ascending, the ramp
 * mode and the destination setpoint. The last three default to false, Fast and 0.0 when only a
 * state is supplied.
 */
using System;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(TemperatureControlState controlState, bool isAscending = false, TemperatureRampMode rampMode = TemperatureRampMode.Fast, 
            double destinationSetpoint = 0.0)
        {
            ControlState = controlState;
            IsAscending = isAscending;
            TemperatureRampMode = rampMode;
            DestinationSetpoint = destinationSetpoint;
        }

        public TemperatureControlState ControlState { get; }

        public double DestinationSetpoint { get; }

        public bool IsAscending { get; }

        public TemperatureRampMode TemperatureRampMode { get; }
    }
}
