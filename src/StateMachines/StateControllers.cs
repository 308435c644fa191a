/*
 * Holds one state controller per configured loop, created through the base table from the given
 * factory. On each TemperatureMeasurementsUpdating event from the monitor, it asks every
 * configured loop to write its control state into that loop's entry of the measurement being
 * updated.
 */
using System.Collections.Generic;
using PrisaDex.TemperatureMonitor;

namespace PrisaDex.StateMachines
{
    /// <summary>
    /// Represents a table of per-loop IStateController instances.
    /// </summary>
    public class StateControllers : DictionaryOf<IStateController>, IStateControllers
    {
        private readonly IMonitor monitor;
        private bool disposed;

        public StateControllers(IMonitor monitor, ITemperatureControllerConfiguration temperatureControllerConfiguration, 
            System.Func<IStateController> factory) 
            : base(temperatureControllerConfiguration, factory, true, false)
        {
            this.monitor = monitor;
            // The handler stays attached for the table's lifetime; Dispose removes it before
            // calling the base Dispose.
            this.monitor.TemperatureMeasurementsUpdating += this.Monitor_TemperatureMeasurementsUpdating;
        }

        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.monitor.TemperatureMeasurementsUpdating -= this.Monitor_TemperatureMeasurementsUpdating;
                this.disposed = true;
            }

            base.Dispose(disposing);
        }
        
        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            // Iterates the configured loops, not the measurement, so the measurement is expected
            // to hold an entry under every configured loop key.
            foreach (KeyValuePair<string, Loop> pair in this.TemperatureControllerConfiguration.Loops)
            {
                var loopMeasurement = e.TemperatureControllerMeasurement.LoopMeasurements[pair.Key];
                var loop = pair.Value;
                loop.UpdateControlStateInLoopMeasurement(loopMeasurement);
            }
        }
    }
}
