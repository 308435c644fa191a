/*
 * Watches monitor updates from construction until disposal. SetKey chooses which input is checked.
 * The channel reported with an error is looked up from the configuration each time an error is
 * raised.
 */
namespace PrisaDex.Errors
{
    using System;

    using PrisaDex;
    using PrisaDex.TemperatureMonitor;
    using PrisaDex.StateMachines;

    /// <summary>
    /// Raises SensorErrorDetected on each measurement update in which the input named by the key
    /// reports a status other than Valid, so it fires again on every update while the fault persists.
    /// </summary>
    public class SensorErrorDetector : ISensorErrorDetector, IRequiresKey
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        private readonly IMonitor monitor;

        /// <summary>
        /// Set by SetKey; the handler reads it on every update.
        /// </summary>
        private string key;

        private bool disposed;

        public SensorErrorDetector(ITemperatureControllerConfiguration temperatureControllerConfiguration, IMonitor monitor)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.monitor = monitor;
            // Subscribes in the constructor, before a key is set.
            this.monitor.TemperatureMeasurementsUpdating += Monitor_TemperatureMeasurementsUpdating;
        }

        public event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        public void SetKey(string newKey)
        {
            this.key = newKey;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnSensorErrorDetected(SensorErrorEventArgs e)
        {
            this.SensorErrorDetected?.Invoke(this, e);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unsubscribes only on the first Dispose(true); later calls return early.
                this.monitor.TemperatureMeasurementsUpdating -= Monitor_TemperatureMeasurementsUpdating;
                this.disposed = true;
            }
        }

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            var inputMeasurement = e.TemperatureControllerMeasurement.GetInputMeasurement(key);
            var sensorStatus = inputMeasurement.Status;
            if (sensorStatus != TemperatureSensorStatus.Valid)
            {
                // The channel is fetched only when the status is not Valid.
                var channel = temperatureControllerConfiguration.GetInput(key).Channel;
                OnSensorErrorDetected(new SensorErrorEventArgs(key, channel, sensorStatus));
            }
        }
    }
}
