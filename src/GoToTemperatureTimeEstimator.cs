/*
 * Estimates how long a move to a new setpoint takes, as ramp time plus a settle wait. The
 * constructor picks one loop, the control loop for OneLoopWithDedicatedSampleSensor and the sample
 * loop otherwise, and keeps that loop's settle criteria table and accelerated ramp generator for
 * every later estimate.
 */
using PrisaDex.DomainControllers;
using PrisaDex.PrisaDex336;

namespace PrisaDex
{
    public class GoToTemperatureTimeEstimator : IGoToTemperatureTimeEstimator
    {
        private readonly IAcceleratedRampDomainGenerator acceleratedRampDomainGenerator;
        private readonly SettleCriteriaDomainTable settleCriteriaDomainTable;

        public GoToTemperatureTimeEstimator(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            IAcceleratedRampDomainGenerators acceleratedRampDomainGenerators)
        {
            var loopKey = temperatureControllerConfiguration.ControlType == ControlType.OneLoopWithDedicatedSampleSensor
                ? temperatureControllerConfiguration.ControlLoop
                : temperatureControllerConfiguration.SampleLoop;
            var loop = temperatureControllerConfiguration.Loops[loopKey];
            settleCriteriaDomainTable = loop.SettleCriteriaDomainTable;
            acceleratedRampDomainGenerator = acceleratedRampDomainGenerators[loopKey];
        }

        public double EstimateTimeToGoToTemperature(
            double fromSetpoint,
            double toSetpoint,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute)
        {
            var rampTime = 0.0;
            // Uniform mode with a rate below Constants.MinimumRampRate counts as no ramp and adds
            // zero; every other case asks the generator for a ramp over the full span.
            if (rampMode != TemperatureRampMode.Uniform || rampRateInDegreesPerMinute >= Constants.MinimumRampRate)
            {
                rampTime = acceleratedRampDomainGenerator.Create(fromSetpoint, toSetpoint, rampMode, rampRateInDegreesPerMinute)
                    .EstimateRampTime(fromSetpoint, toSetpoint);
            }

            var settleCriteriaDomain = settleCriteriaDomainTable.GetDomain(toSetpoint);
            // The wait comes from the settle domain that covers the target setpoint, with Fast
            // mode using its own wait, and it is added to the ramp time with no unit conversion.
            var waitTimeInSeconds = rampMode == TemperatureRampMode.Fast
                ? settleCriteriaDomain.FastModeWaitTimeInSeconds
                : settleCriteriaDomain.WaitTimeInSeconds;
            return rampTime + waitTimeInSeconds;
        }
    }
}
