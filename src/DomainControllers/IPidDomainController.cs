/*
 * Declares a PID domain controller that can also be disposed.
 */
using System;

namespace PrisaDex.DomainControllers
{
    public interface IPidDomainController : IDomainController<PidDomain>, IDisposable
    {
    }
}
