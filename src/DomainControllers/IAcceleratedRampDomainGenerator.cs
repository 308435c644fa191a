/*
 * Contract for a disposable factory that turns two setpoints, a ramp mode and a rate into a
 * RampRateDomainTable.
 */
using System;

namespace PrisaDex.DomainControllers
{
    public interface IAcceleratedRampDomainGenerator : IDisposable
    {
        RampRateDomainTable Create(double fromSetpoint, double toSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute);
    }
}
