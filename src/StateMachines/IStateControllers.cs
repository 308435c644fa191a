using System;

namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Table of IStateController by loop or input key.
    /// </summary>
    public interface IStateControllers : IDisposable
    {
        IStateController this[string key] { get; }
    }
}
