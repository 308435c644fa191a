namespace PrisaDex
{
    using PrisaDex.MLInfrastructure;
    
    public interface ITemperatureReader
    {
        #region Methods

        /// <summary>
        /// Reads the temperature from the instrument.
        /// </summary>
        /// <param name="accessKeyOrInputChannel">
        /// An access key or an input channel.
        /// </param>
        Temperature ReadTemperature(string accessKeyOrInputChannel);

        /// <summary>
        /// Drift is computed over DriftMeasurementSeconds.
        /// </summary>
        double ReadTemperatureDriftInDegreesPerMinute(string accessKey);

        #endregion
    }
}
