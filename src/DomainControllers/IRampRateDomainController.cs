/*
 * Narrows the generic domain controller to RampRateDomain, adding a settable DomainTable and
 * separate lookups by setpoint for ascending and descending ramps.
 */
using System;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.DomainControllers
{
    public interface IRampRateDomainController : IDomainController<RampRateDomain>, IDisposable
    {
        DomainTable<RampRateDomain> DomainTable { get; set; }
        RampRateDomain GetAscendingRampDomain(double setpointInPreferredUnits);
        RampRateDomain GetDescendingRampDomain(double setpointInPreferredUnits);
    }
}
