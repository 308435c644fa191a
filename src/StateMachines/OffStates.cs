/*
 * Collects Off states in a DictionaryOf built from the controller configuration and a factory that
 * creates each state.
 */
using System;

namespace PrisaDex.StateMachines
{
    public class OffStates : DictionaryOf<IOffState>, IOffStates
    {
        public OffStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<IOffState> factory)
            : base(temperatureControllerConfiguration, factory, true, false) { }
    }
}
