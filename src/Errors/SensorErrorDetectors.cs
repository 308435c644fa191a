namespace PrisaDex.Errors
{
    using System;

    /// <summary>
    /// Collection of sensor error detectors made by the factory; unlike the other collections here,
    /// it passes true for both createLoopKeyValuePairs and createInputKeyValuePairs.
    /// </summary>
    public class SensorErrorDetectors : DictionaryOf<ISensorErrorDetector>, ISensorErrorDetectors
    {
        public SensorErrorDetectors(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<SensorErrorDetector> factory)
            : base(temperatureControllerConfiguration, factory, createLoopKeyValuePairs: true, createInputKeyValuePairs: true)
        {
        }
    }
}
