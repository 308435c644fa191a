namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of ISettledState by loop or input key.
    /// </summary>
    public interface ISettledStates
    {
        ISettledState this[string key] { get; }
    }
}
