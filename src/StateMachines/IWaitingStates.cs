namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IWaitingState by loop or input key.
    /// </summary>
    public interface IWaitingStates
    {
        IWaitingState this[string key] { get; }
    }
}
