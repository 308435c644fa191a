namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of ISettlingState by loop or input key.
    /// </summary>
    public interface ISettlingStates
    {
        ISettlingState this[string key] { get; }
    }
}
