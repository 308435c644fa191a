/*
 * Collects Ramping states in a DictionaryOf built from the controller configuration and a factory
 * that creates each state.
 */
using System;

namespace PrisaDex.StateMachines
{
    public class RampingStates : DictionaryOf<IRampingState>, IRampingStates
    {
        public RampingStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<IRampingState> factory)
            : base(temperatureControllerConfiguration, factory, true, false) { }
    }
}
