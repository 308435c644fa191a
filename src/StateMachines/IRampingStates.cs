namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IRampingState by loop or input key.
    /// </summary>
    public interface IRampingStates
    {
        IRampingState this[string key] { get; }
    }
}
