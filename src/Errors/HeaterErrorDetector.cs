/*
 * Watches a single loop for heater faults. The constructor subscribes to the monitor's
 * TemperatureMeasurementsUpdating event. On each update the handler reads the keyed loop's output
 * measurement. When the status is not Valid, it looks up that loop's output channel in the
 * configuration and raises HeaterErrorDetected. The handler looks up both the measurement and the
 * configured loop by the key given to SetKey, so that key has to name a loop present in both.
 */
namespace PrisaDex.Errors
{
    using System;
    using PrisaDex.TemperatureMonitor;
    
    /// <summary>
    /// Watches one loop, chosen by SetKey, and raises an event on every update whose heater status
    /// is not Valid. It does not remove duplicates, so a fault that persists fires on every
    /// update.
    /// </summary>
    public class HeaterErrorDetector : IHeaterErrorDetector, IRequiresKey
    {
        /// <summary>
        /// Used only to find the output channel of a failing loop, never to decide whether a fault
        /// exists.
        /// </summary>
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IMonitor monitor;
        private string key;
        private bool disposed;

        public HeaterErrorDetector(ITemperatureControllerConfiguration temperatureControllerConfiguration, IMonitor monitor)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.monitor = monitor;
            // The handler is attached as soon as the object is built, so events can arrive before
            // SetKey runs. Dispose is the only place it is detached.
            this.monitor.TemperatureMeasurementsUpdating += this.Monitor_TemperatureMeasurementsUpdating;
        }

        public event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        /// <summary>
        /// Replaces the key without resubscribing, so the next update is checked against the new
        /// loop.
        /// </summary>
        public void SetKey(string newKey)
        {
            this.key = newKey;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnHeaterErrorDetected(HeaterErrorEventArgs e)
        {
            this.HeaterErrorDetected?.Invoke(this, e);
        }

        /// <summary>
        /// The disposed flag is set only when disposing is true. A repeat call returns early
        /// instead of unsubscribing a second time.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                // Free any managed objects here.
                this.monitor.TemperatureMeasurementsUpdating -= this.Monitor_TemperatureMeasurementsUpdating;
                this.disposed = true; 
            }
        }

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        { 
            // The same key indexes both the measurement dictionary and the configured loops below,
            // so a key missing from either makes this handler throw inside the monitor's event.
            OutputMeasurement measurement = e.TemperatureControllerMeasurement.LoopMeasurements[this.key].OutputMeasurement;
            if (measurement.HeaterStatus != HeaterStatus.Valid)
            {
                // The channel comes from the configuration, not from the measurement, so the event
                // reports the configured output for the key.
                string channel = this.temperatureControllerConfiguration.Loops[this.key].Output.Channel;
                this.OnHeaterErrorDetected(new HeaterErrorEventArgs(this.key, channel, measurement.HeaterStatus));
            }
        }
    }
}
