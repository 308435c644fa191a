/*
 * Checks RampRateDomainTable on a table with upper boundaries 10 and 20: lookup takes the first
 * row whose boundary is at or above the value and, beyond the top, the last row; IsOnNewDomain
 * reports only a change of row until reset; ramp time sums each band at its rate; and acceleration
 * multiplies the rates on one side of a boundary.
 */
using PrisaDex.DomainControllers;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    public class DomainTableTests
    {
        private static RampRateDomainTable Table() => new RampRateDomainTable
        {
            new RampRateDomain {UpperBoundary = 10, DegreesPerMinute = 2, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3},
            new RampRateDomain {UpperBoundary = 20, DegreesPerMinute = 1, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3}
        };

        [Fact]
        public void AValueFallsInTheFirstRowAtOrAboveIt()
        {
            var table = Table();

            Assert.Same(table[0], table.GetDomain(10));
            Assert.Same(table[1], table.GetDomain(10.5));
            Assert.Same(table[1], table.GetDomain(500));
            Assert.Equal(20, table.HighestDomainBoundary);
        }

        [Fact]
        public void CrossingABoundaryIsANewDomainOnce()
        {
            var table = Table();

            Assert.True(table.IsOnNewDomain(5, out var first));
            Assert.False(table.IsOnNewDomain(9, out _));
            Assert.True(table.IsOnNewDomain(15, out var second));
            Assert.Same(table[0], first);
            Assert.Same(table[1], second);
            table.ResetCurrentDomain();
            Assert.True(table.IsOnNewDomain(15, out _));
        }

        [Fact]
        public void RampTimeAddsEachBandAtItsRate()
        {
            // From 5 to 10 at 2 per minute takes 150 s and from 10 to 15 at 1 per minute takes 300
            // s, so 450 in all.
            Assert.Equal(450, Table().EstimateRampTime(15, 5), 6);
        }

        [Fact]
        public void AccelerationSplitsTheTableAtTheBoundary()
        {
            var table = Table();

            table.AccelerateRampRateBelow(10, TemperatureRampMode.Fast);
            table.AccelerateRampRateAbove(10, TemperatureRampMode.Uniform);

            // Row 0 uses the fast multiplier, 2 × 3 = 6; row 1 uses the uniform one, 1 × 2 = 2.
            Assert.Equal(6, table[0].DegreesPerMinute);
            Assert.Equal(2, table[1].DegreesPerMinute);
            Assert.NotEqual(Table(), table);
        }
    }
}
