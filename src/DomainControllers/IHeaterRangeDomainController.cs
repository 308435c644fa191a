/*
 * Narrows the generic domain controller to HeaterRangeDomain and exposes its DomainTable as a
 * settable property.
 */
using System;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.DomainControllers
{
    public interface IHeaterRangeDomainController : IDomainController<HeaterRangeDomain>, IDisposable
    {
        DomainTable<HeaterRangeDomain> DomainTable { get; set; }
    }
}
