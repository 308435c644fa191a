/*
 * Reports a control state as controlling unless it is Off or Tripped, so Paused counts as
 * controlling.
 */
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public static class ControlStateExtensions
    {
        public static bool IsControlling(this TemperatureControlState controlState) => 
            controlState != TemperatureControlState.Off && controlState != TemperatureControlState.Tripped;
    }
}
