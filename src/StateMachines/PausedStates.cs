/*
 * Collects Paused states in a DictionaryOf built from the controller configuration and a factory
 * that creates each state.
 */
using System;

namespace PrisaDex.StateMachines
{
    public class PausedStates : DictionaryOf<IPausedState>, IPausedStates
    {
        public PausedStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<IPausedState> factory)
            : base(temperatureControllerConfiguration, factory, true, false) { }
    }
}
