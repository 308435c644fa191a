namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IUnknownState by loop or input key.
    /// </summary>
    public interface IUnknownStates
    {
        IUnknownState this[string key] { get; }
    }
}
