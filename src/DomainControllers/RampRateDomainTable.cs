/*
 * Ordered table of ramp-rate domains, serialized as RampRateDomain items, that can scale its rates
 * below or above a boundary and estimate ramp duration across domains. The copy constructor and
 * Copy both add each item's Copy, a memberwise clone, so scaling a copy leaves the source rates
 * untouched.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "", ItemName = "RampRateDomain")]
    public class RampRateDomainTable : DomainTable<RampRateDomain>
    {
        #region Constructors and Destructors

        public RampRateDomainTable()
        {
        }

        /// <summary>
        /// Adds copies of the source's items, not the items themselves; a null source throws when
        /// the loop enumerates it.
        /// </summary>
        public RampRateDomainTable(RampRateDomainTable source)
        {
            foreach (var item in source)
            {
                this.Add(item.Copy());
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Multiplies the rate of each domain whose upper boundary is at or below the given value;
        /// rate 2 with a normal multiplier of 1.5 becomes 3. A second call compounds the factor
        /// again.
        /// </summary>
        public void AccelerateRampRateBelow(double upperBoundary, TemperatureRampMode rampMode)
        {
            foreach (var domain in this)
            {
                if (domain.UpperBoundary > upperBoundary)
                {
                    continue;
                }

                // Fast takes the fast multiplier; Normal and Uniform both take the normal one.
                var factor = rampMode == TemperatureRampMode.Fast
                    ? domain.FastModeRampRateMultiplier
                    : domain.RampRateMultiplier;
                domain.DegreesPerMinute *= factor;
            }
        }

        /// <summary>
        /// Counterpart of the method above for domains whose upper boundary is strictly greater, so
        /// the two split the table with no overlap.
        /// </summary>
        public void AccelerateRampRateAbove(double upperBoundary, TemperatureRampMode rampMode)
        {
            foreach (var domain in this)
            {
                if (domain.UpperBoundary <= upperBoundary)
                {
                    continue;
                }

                var factor = rampMode == TemperatureRampMode.Fast
                    ? domain.FastModeRampRateMultiplier
                    : domain.RampRateMultiplier;
                domain.DegreesPerMinute *= factor;
            }
        }

        /// <summary>
        /// Sums, over each domain the span crosses, the part of the span inside it divided by its
        /// rate, times 60, so rates per minute yield seconds. Direction is ignored because the
        /// endpoints are swapped into ascending order. Each domain's lower edge is the previous
        /// item's upper boundary, so the result depends on items being in ascending boundary order.
        /// </summary>
        public double EstimateRampTime(double fromSetpoint, double toSetpoint)
        {
            if (toSetpoint < fromSetpoint)
            {
                var temp = fromSetpoint;
                fromSetpoint = toSetpoint;
                toSetpoint = temp;
            }

            var minutes = 0.0;
            // A fresh domain's UpperBoundary serves as the lower edge of the first item.
            var previous = new RampRateDomain();
            foreach (var current in this)
            {
                if (fromSetpoint < current.UpperBoundary)
                {
                    var low = previous.UpperBoundary < fromSetpoint ? fromSetpoint : previous.UpperBoundary;
                    var high = current.UpperBoundary < toSetpoint ? current.UpperBoundary : toSetpoint;
                    // Domains with upper bounds 100 (2 per minute) and 300 (5 per minute), from 50
                    // to 200: (100−50)/2×60 = 1500, then (200−100)/5×60 = 1200, for 2700 in total.
                    var delta = high - low;
                    minutes += delta / current.DegreesPerMinute * 60.0;
                    // Stops after the domain holding the target; when the target equals a boundary
                    // exactly, the next domain is also visited and adds a zero span before
                    // breaking.
                    if (current.UpperBoundary > toSetpoint)
                    {
                        break;
                    }
                }

                previous = current;
            }

            return minutes;
        }

        public RampRateDomainTable Copy()
        {
            var result = new RampRateDomainTable();
            foreach (var item in this)
            {
                result.Add(item.Copy());
            }

            return result;
        }
        #endregion
    }
}
