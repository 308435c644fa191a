/*
 * Ramps the configured sample loop to a requested temperature, so the loop that heats is also the
 * loop whose settling is watched. The base LoopController supplies the loop, the units and the
 * workflow around it.
 */
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.Logging;

namespace PrisaDex
{
    public class OneLoopController : LoopController
    {
        public OneLoopController(IWaiter waiter, TemperatureMonitor.IMonitor monitor, 
            IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator, IGoToTemperatureResultLogger goToTemperatureResultLogger,
            ITemperatureControllerConfiguration temperatureControllerConfiguration) : base(
            waiter, monitor, goToTemperatureTimeEstimator, goToTemperatureResultLogger, 
            temperatureControllerConfiguration, temperatureControllerConfiguration.SampleLoop)
        {

        }

        protected override void StartLoops(double temperatureInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, 
            bool isDataAcquisitionInProgress)
        {
            // Callers give the temperature in preferred units, but the loop works in SI.
            double temperatureInSi = PreferredUnits.ConvertToSi(temperatureInPreferredUnits);
            // The settle target is set before the ramp starts, so settling is judged against the
            // new value from the first reading onward.
            Loop.SetpointToDetectSettle = temperatureInSi;
            Loop.StartRamp(temperatureInSi, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);

        }
    }
}
