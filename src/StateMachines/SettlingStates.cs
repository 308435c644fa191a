using System;

namespace PrisaDex.StateMachines
{
    /// <summary>
    /// One Settling state per configured loop, built by the factory.
    /// </summary>
    public class SettlingStates : DictionaryOf<ISettlingState>, ISettlingStates
    {
        public SettlingStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<ISettlingState> factory)
            : base(temperatureControllerConfiguration, factory, true, false) { }
    }
}
