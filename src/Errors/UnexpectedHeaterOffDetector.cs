namespace PrisaDex.Errors
{
    using System;

    using PrisaDex;
    using PrisaDex.DomainControllers;
    using PrisaDex.PrisaDex336;
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.StateMachines;
    using PrisaDex.TemperatureMonitor;

    using MCSPlatformCommon.Drivers;

    /// <summary>
    /// Reports a heater found in range Off while its loop is controlling and the active domain
    /// expects a nonzero range.
    /// </summary>
    public class UnexpectedHeaterOffDetector : IUnexpectedHeaterOffDetector, IRequiresKey
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        private readonly IHeaterRangeDomainControllers heaterRangeDomainControllers;

        private readonly IMonitor temperatureMonitor;

        /// <summary>
        /// Disable takes this lock and Enable releases it, so the measurement handler blocks
        /// between the two calls. Both must run on the same thread and be paired, or Monitor.Exit
        /// throws.
        /// </summary>
        private readonly object lockObject = new object();

        private IHeaterRangeDomainController heaterRangeDomainController;

        private string key;

        private int detectionCount;

        private bool disposed;

        public UnexpectedHeaterOffDetector(ITemperatureControllerConfiguration temperatureControllerConfiguration, IHeaterRangeDomainControllers heaterRangeDomainControllers, IMonitor temperatureMonitor)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.heaterRangeDomainControllers = heaterRangeDomainControllers;
            this.temperatureMonitor = temperatureMonitor;
            this.temperatureMonitor.TemperatureMeasurementsUpdated += TemperatureMonitor_TemperatureMeasurementsUpdated;
        }

        public event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        public void SetKey(string newKey)
        {
            key = newKey;
            // The heater range controller for the key must exist before the first check, because
            // the handler reads it under the lock.
            heaterRangeDomainController = heaterRangeDomainControllers[key];
        }

        public void Enable()
        {
            System.Threading.Monitor.Exit(lockObject);
        }

        public void Disable()
        {
            System.Threading.Monitor.Enter(lockObject);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnUnexpectedHeaterOffDetected(UnexpectedHeaterOffEventArgs e)
        {
            UnexpectedHeaterOffDetected?.Invoke(this, e);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                temperatureMonitor.TemperatureMeasurementsUpdated -= TemperatureMonitor_TemperatureMeasurementsUpdated;
                disposed = true;
            }
        }

        private void TemperatureMonitor_TemperatureMeasurementsUpdated(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            var controlState = temperatureControllerConfiguration.Loops[key].StateController.CurrentState.ControlState;
            // A loop that is not controlling may have its output Off on purpose, so it is never
            // reported; nor is a loop in Unknown, which has no heater range domain to expect.
            if (!controlState.IsControlling() || controlState == TemperatureControlState.Unknown)
            {
                // When disabled, Output is normally set in Off mode.
                return;
            }

            var loopMeasurement = e.TemperatureControllerMeasurement.LoopMeasurements[key];
            Loop loop;
            string outputChannel;
            double shutdownTemperature, heaterTemperature;
            lock (lockObject)
            {
                // Skips readings taken within 2 s of a domain table change. Example: with the
                // table changed at 10:00:00.0, a reading stamped 10:00:01.5 is ignored and one
                // stamped 10:00:02.0 is checked.
                if (e.TemperatureControllerMeasurement.Timestamp < heaterRangeDomainController.TimestampWhenDomainTableIsChanged + TimeSpan.FromSeconds(2.0))
                {
                    // Heater might still be pre-shutdown Off at change of range.
                    return;
                }

                var actualHeaterRange = (HeaterRange)loopMeasurement.OutputMeasurement.HeaterRange;
                // A loop entering its first ramp can read as controlling before the ramp has given
                // its heater range controller a table, so no domain yet expects nothing.
                var expectedHeaterRange = (HeaterRange)(heaterRangeDomainController.GetCurrentDomain()?.HeaterRange ?? 0);
                // Reports only when the heater reads Off and the current domain expects a range
                // other than Off.
                if (actualHeaterRange != HeaterRange.Off || expectedHeaterRange == HeaterRange.Off)
                {
                    detectionCount = 0;
                    return;
                }

                // Reports only after UnexpectedHeaterOffDetectionCount detections in a row, so the
                // reading taken just before a new domain's range is sent is not reported.
                if (++detectionCount < temperatureControllerConfiguration.UnexpectedHeaterOffDetectionCount)
                {
                    return;
                }

                loop = temperatureControllerConfiguration.Loops[key];
            }

            outputChannel = loop.Output.Channel;
            shutdownTemperature = loop.Input.ShutdownTemperature;
            // Converts the reading to SI so it can be compared with the shutdown temperature in
            // kelvin.
            heaterTemperature = loop.Input.PreferredUnits.ConvertToSi(loopMeasurement.InputMeasurement.TemperatureInPreferredUnits);
            // Raised outside the lock, so a handler that calls Disable does not deadlock on this
            // thread.
            OnUnexpectedHeaterOffDetected(new UnexpectedHeaterOffEventArgs(key, outputChannel, heaterTemperature, shutdownTemperature));
        }
    }
}
