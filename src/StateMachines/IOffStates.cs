namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IOffState by loop or input key.
    /// </summary>
    public interface IOffStates
    {
        IOffState this[string key] { get; }
    }
}
