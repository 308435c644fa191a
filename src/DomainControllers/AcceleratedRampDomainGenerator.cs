/*
 * Builds the ramp-rate domain table for a ramp from one setpoint to another. A Uniform ramp gets a
 * single domain running at the requested rate. Any other mode takes the loop's ascending or
 * descending table, so SetKey must have been called first. It then inserts a boundary
 * minimum1XDegrees short of the destination and accelerates the domains on the far side of that
 * boundary. Create stores the destination and the chosen source table in fields, and the private
 * helpers read them from there.
 */
namespace PrisaDex.DomainControllers
{
    using System;

    using PrisaDex.MLInfrastructure.Enums;

    public class AcceleratedRampDomainGenerator : IAcceleratedRampDomainGenerator, IRequiresKey
    {
        /// <summary>
        /// Width of the band next to the destination that keeps the table's own rate. Acceleration
        /// is only applied beyond this band.
        /// </summary>
        private readonly double minimum1XDegrees;

        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        /// <summary>
        /// Assigned by SetKey; a non-uniform Create dereferences it.
        /// </summary>
        private Loop loop;

        /// <summary>
        /// Source table chosen by the latest non-uniform Create; the helpers split domains from it.
        /// </summary>
        private RampRateDomainTable rampRateDomainTable;

        private double destinationSetpoint;

        private bool disposed;

        public AcceleratedRampDomainGenerator(ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.minimum1XDegrees = temperatureControllerConfiguration.Minimum1XDegrees;
        }

        public void SetKey(string key)
        {
            this.loop = temperatureControllerConfiguration.Loops[key];
        }

        public RampRateDomainTable Create(double fromSetpoint, double toSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute)
        {
            // Equal setpoints are not ascending, so they take the descending path.
            bool ascending = fromSetpoint < toSetpoint;
            // Uniform mode ignores the direction, the loop and its tables;
            // rampRateInDegreesPerMinute is only used on this path.
            if (rampMode == TemperatureRampMode.Uniform)
            {
                return CreateUniformDomainTable(rampRateInDegreesPerMinute);
            }

            destinationSetpoint = toSetpoint;
            rampRateDomainTable = ascending ? this.loop.AscendingRampRateDomainTable : this.loop.DescendingRampRateDomainTable;
            return ascending ? CreateAscendingAcceleratedDomainTable(rampMode) : CreateDescendingAcceleratedDomainTable(rampMode);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.disposed = true;
            }
        }

        private static RampRateDomainTable CreateUniformDomainTable(double rampRateInDegreesPerMinute)
        {
            return new RampRateDomainTable
            {
                new RampRateDomain
                {
                    // One domain with both multipliers at 1.0, so the requested rate is used
                    // unscaled up to this boundary.
                    UpperBoundary = 1600.0, DegreesPerMinute = rampRateInDegreesPerMinute, FastModeRampRateMultiplier = 1.0, RampRateMultiplier = 1.0
                }
            };
        }

        private RampRateDomainTable CreateAscendingAcceleratedDomainTable(TemperatureRampMode rampMode)
        {
            var domainTable = new RampRateDomainTable(rampRateDomainTable);

            // Example: destination 300 and minimum 5 give a boundary at 295. Domains below 295 are
            // accelerated and 295 to 300 keeps its rate. A destination of 5 or less leaves no
            // boundary, and the table is returned as built.
            var newUpperBoundary = destinationSetpoint - minimum1XDegrees;
            if (newUpperBoundary <= 0.0)
            {
                return domainTable;
            }

            AddNewUpperBoundaryDomain(newUpperBoundary, domainTable);
            domainTable.AccelerateRampRateBelow(newUpperBoundary, rampMode);
            return domainTable;
        }

        private RampRateDomainTable CreateDescendingAcceleratedDomainTable(TemperatureRampMode rampMode)
        {
            var domainTable = new RampRateDomainTable(this.rampRateDomainTable);

            // Example: destination 10 and minimum 5 give 15, and rates above 15 are accelerated. A
            // boundary at or above the highest domain boundary leaves nothing to accelerate.
            var newUpperBoundary = destinationSetpoint + minimum1XDegrees;
            if (newUpperBoundary >= this.rampRateDomainTable.HighestDomainBoundary)
            {
                return domainTable;
            }

            AddNewUpperBoundaryDomain(newUpperBoundary, domainTable);
            domainTable.AccelerateRampRateAbove(newUpperBoundary, rampMode);
            return domainTable;
        }

        private void AddNewUpperBoundaryDomain(double newUpperBoundary, RampRateDomainTable result)
        {
            // The new domain copies the rate and multipliers of the domain it falls in, so the
            // split alone changes no rate until acceleration is applied.
            var rampRateDomain = this.rampRateDomainTable.GetDomain(newUpperBoundary);
            var newRampRateDomain = new RampRateDomain
            {
                UpperBoundary = newUpperBoundary,
                DegreesPerMinute = rampRateDomain.DegreesPerMinute,
                RampRateMultiplier = rampRateDomain.RampRateMultiplier,
                FastModeRampRateMultiplier = rampRateDomain.FastModeRampRateMultiplier
            };
            result.AddInSortedOrder(newRampRateDomain);
        }
    }
}
