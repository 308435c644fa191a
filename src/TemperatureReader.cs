using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.Communicators;
using TemperatureMonitor = PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    /// <summary>
    /// Provides methods for reading the temperatures measured by the temperature controller.
    /// </summary>
    public class TemperatureReader : ITemperatureReader
    {
        #region Constructors

        public TemperatureReader(TemperatureMonitor.IMonitor monitor, ITemperatureControllerConfiguration temperatureControllerConfiguration,
            ITemperatureQuery temperatureQuery, ITemperatureStatusQuery temperatureStatusQuery, 
            IInputChannelValidator inputChannelValidator, ISensorInfoExtractor sensorInfoExtractor)
        {
            this.monitor = monitor;
            this.loops = temperatureControllerConfiguration.Loops;
            this.inputs = temperatureControllerConfiguration.Inputs;
            this.temperatureQuery = temperatureQuery;
            this.temperatureStatusQuery = temperatureStatusQuery;
            this.inputChannelValidator = inputChannelValidator;
            this.sensorInfoExtractor = sensorInfoExtractor;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Read temperature measured by the device.
        /// If the access key is defined in the configuration file for the LS336, read from the Temperature monitor,
        /// otherwise read from the device
        /// </summary>
        /// <param name="accessKeyOrInputChannel">The access key or the input channel used to read the temperature.</param>
        /// <returns>An instance of a <see cref="Temperature"/> object.</returns>
        public Temperature ReadTemperature(string accessKeyOrInputChannel)
        {
            var key = accessKeyOrInputChannel;
            // Configured access keys are tried before the value is treated as an input channel, so
            // a key that is also a valid channel name always reads from the monitor.
            if (IsKeyIncludedInConfiguration(key))
            {
                // If the key has been included in the device configuration, read the last value from the Temperature monitor.
                return GetLatestFromMonitor(key);
            }

            // If the access key is not in the configuration, consider the access key to be an input channel.

            var inputChannel = accessKeyOrInputChannel;
            // Validation runs only after the key lookup fails, so configured access keys never
            // have to be valid channel names.
            inputChannelValidator.ThrowIfInvalid(inputChannel);

            // If the input channel is mapped to a key in the configuration file, read from the monitor.
            if (IsInputChannelMappedToKeyInConfiguration(inputChannel, out key))
            {
                // A channel that belongs to a configured loop or input is read from the monitor
                // cache instead of querying the device again.
                return GetLatestFromMonitor(key);
            }

            // The input channel wasn't mapped to a key in the configuration file so read the temperature directly from the device.
            var sensorInfo = sensorInfoExtractor.GetSensorInfoByInputChannel(inputChannel, true);
            // The status is queried before the temperature; a non-Valid status yields NaN in
            // preferred units, and in that case the temperature itself is never queried.
            return new Temperature(temperatureStatusQuery.QueryStatus(inputChannel) == TemperatureSensorStatus.Valid ?
                temperatureQuery.QueryTemperature(inputChannel, sensorInfo.PreferredUnits) : double.NaN,
                sensorInfo.PreferredUnits);
        }

        /// <summary>
        /// Reads the temperature drift in degrees per minute.
        /// </summary>
        /// <param name="accessKey">The access key</param>
        /// <returns>The temperature drift in degrees per minute.</returns>
        /// <exception cref="InvalidInstrumentConfigurationException">If the configuration does not contain the access key.</exception>
        public double ReadTemperatureDriftInDegreesPerMinute(string accessKey)
        {
            // Drift exists only for configured keys, because only those are tracked by the
            // monitor; a raw input channel is rejected here.
            if (!IsKeyIncludedInConfiguration(accessKey))
            {
                string message = $"Cannot calculate temperature drift because the access key '{accessKey}' is not defined in settings.";
                throw new InvalidInstrumentConfigurationException("PrisaDex336", message);
            }

            return monitor.GetLatestInputMeasurement(accessKey).DriftPerMinute;
        }

        #endregion

        #region Private Fields

        private readonly TemperatureMonitor.IMonitor monitor;
        private readonly Loops loops;
        private readonly Inputs inputs;
        private readonly ITemperatureQuery temperatureQuery;
        private readonly ITemperatureStatusQuery temperatureStatusQuery;
        private readonly IInputChannelValidator inputChannelValidator;
        private readonly ISensorInfoExtractor sensorInfoExtractor;

        #endregion

        #region Private Methods

        private Temperature GetLatestFromMonitor(string key)
        {
            var inputMeasurement = monitor.GetLatestInputMeasurement(key);
            // An invalid sensor status is reported as NaN, keeping the units, and the stale
            // temperature is not returned.
            return new Temperature(inputMeasurement.Status == TemperatureSensorStatus.Valid ? inputMeasurement.TemperatureInPreferredUnits : double.NaN,
                inputMeasurement.PreferredUnits);
        }

        private bool IsKeyIncludedInConfiguration(string key)
        {
            // Loops or inputs may be null when they are absent from the configuration; a null is
            // treated as not containing the key.
            var isKeyInLoops = loops?.ContainsKey(key) == true;
            var isKeyInInputs = inputs?.ContainsKey(key) == true;
            return isKeyInLoops || isKeyInInputs;
        }

        /// <summary>
        /// Loops are searched before inputs, and the first match wins if the same channel appears
        /// more than once.
        /// </summary>
        private bool IsInputChannelMappedToKeyInConfiguration(string inputChannel, out string key)
        {
            if (loops != null)
            {
                foreach (var keyValuePair in loops)
                {
                    if (keyValuePair.Value.Input.Channel == inputChannel)
                    {
                        key = keyValuePair.Key;
                        return true;
                    }
                }
            }

            if (inputs != null)
            {
                foreach (var keyValuePair in inputs)
                {
                    if (keyValuePair.Value.Channel == inputChannel)
                    {
                        key = keyValuePair.Key;
                        return true;
                    }
                }
            }
            key = null;
            return false;
        }

        #endregion
    }
}
