namespace PrisaDex.StateMachines
{ 
    /// <summary>
    /// Represents a table of per-loop IWaitingState instances.
    /// </summary>
    public class WaitingStates : DictionaryOf<IWaitingState>, IWaitingStates
    {
        /// <summary>
        /// The two flags are passed unchanged to DictionaryOf.
        /// </summary>
        public WaitingStates(ITemperatureControllerConfiguration temperatureControllerConfiguration, System.Func<IWaitingState> factory) : 
             base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
