/*
 * Estimates how long moving between two setpoints takes, given the ramp mode and a ramp rate in
 * degrees per minute.
 */
namespace PrisaDex
{
    public interface IGoToTemperatureTimeEstimator
    {
        #region Methods

        double EstimateTimeToGoToTemperature(
            double fromSetpoint,
            double toSetpoint,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute);

        #endregion
    }
}
