/*
 * Collects Settled states in a DictionaryOf built from the controller configuration and a factory
 * that creates each state.
 */
using System;

namespace PrisaDex.StateMachines
{
    public class SettledStates : DictionaryOf<ISettledState>, ISettledStates
    {
        public SettledStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<ISettledState> factory)
            : base(temperatureControllerConfiguration, factory, true, false) { }
    }
}
