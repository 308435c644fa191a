namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Represents a table of per-loop IUnknownState instances.
    /// </summary>
    public class UnknownStates : DictionaryOf<IUnknownState>, IUnknownStates
    {
        /// <summary>
        /// The two flags are passed unchanged to DictionaryOf.
        /// </summary>
        public UnknownStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, System.Func<IUnknownState> factory) : 
            base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
