namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IPausedState by loop or input key.
    /// </summary>
    public interface IPausedStates
    {
        IPausedState this[string key] { get; }
    }
}
