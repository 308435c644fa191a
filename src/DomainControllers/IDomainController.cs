/*
 * Generic disposable contract that finds domains of type T by setpoint and tracks a current one
 * and its StateController.
 */
using System;
using PrisaDex.StateMachines;

namespace PrisaDex.DomainControllers
{
    /// <summary>
    /// The out modifier makes T covariant, which is allowed because T appears here only as a return
    /// type.
    /// </summary>
    public interface IDomainController<out T> : IDisposable
    {
        DateTime TimestampWhenDomainTableIsChanged { get; }
        IStateController StateController { get; set; }
        void Start();
        void Stop();
        void SetCurrentDomain(double setpoint);
        T GetCurrentDomain();
        T GetDomain(double setpoint);
    }
}
