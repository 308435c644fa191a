/*
 * Event data that carries the setpoint value of a canceled go-to-temperature operation.
 */
using System;

namespace PrisaDex
{
    public class GoToTemperatureCanceledEventArgs : EventArgs
    {
        public GoToTemperatureCanceledEventArgs(double setpointInPreferredUnits)
        {
            SetpointInPreferredUnits = setpointInPreferredUnits;
        }

        public double SetpointInPreferredUnits { get; }
    }
}
