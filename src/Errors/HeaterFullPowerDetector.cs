/*
 * Detects a heater held at full power. On each monitor update it checks whether the keyed loop's
 * output is on the LS336 High range at 100% or more. A Stopwatch, started on the first update and
 * restarted on any update that is not at full power, measures how long full power has lasted. Once
 * that time passes AllowedHeaterFullPowerSeconds, HeaterFullPowerDetected fires on every further
 * full-power update until power drops. The key from SetKey must exist in both the measurements and
 * the configured loops, and Dispose detaches from the monitor.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Diagnostics;
    using PrisaDex.MLInfrastructure.Enums;
    using Ls336HeaterRange = PrisaDex.PrisaDex336.HeaterRange;
    using PrisaDex.TemperatureMonitor;
    
    public class HeaterFullPowerDetector : IHeaterFullPowerDetector, IRequiresKey
    {
        private readonly TimeSpan fullPowerDuration;
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IMonitor monitor;
        private string key;
        /// <summary>
        /// Created on the first update rather than in the constructor, so time before the first
        /// measurement is never counted.
        /// </summary>
        private Stopwatch heaterFullPowerTimer;
        private bool disposed;
        /// <summary>
        /// Cleared after the first update, so the Stopwatch is created exactly once.
        /// </summary>
        private bool isFirstMeasurement = true;

        public HeaterFullPowerDetector(ITemperatureControllerConfiguration temperatureControllerConfiguration, IMonitor monitor)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.monitor = monitor;
            this.monitor.TemperatureMeasurementsUpdating += this.Monitor_TemperatureMeasurementsUpdating;
            // Read once at construction; a setting of 120 gives a two-minute limit, and later
            // configuration changes do not affect this instance.
            this.fullPowerDuration = TimeSpan.FromSeconds(temperatureControllerConfiguration.AllowedHeaterFullPowerSeconds);
        }

        public event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        public void SetKey(string newKey)
        {
            this.key = newKey;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnHeaterFullPowerDetected(HeaterFullPowerEventArgs e)
        {
            this.HeaterFullPowerDetected?.Invoke(this, e);
        }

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
            if (isFirstMeasurement)
            {
                // If the first update is already at full power, the count starts from here.
                heaterFullPowerTimer = Stopwatch.StartNew();
                isFirstMeasurement = false;
            }
            LoopMeasurement loopMeasurement = e.TemperatureControllerMeasurement.LoopMeasurements[this.key];
            double outputPercent = loopMeasurement.OutputMeasurement.OutputPercent;
            // Both conditions must hold, so High range at 99.9% or Medium range at 100% counts as
            // not full power and resets the count to zero.
            if (!((Ls336HeaterRange)loopMeasurement.OutputMeasurement.HeaterRange == Ls336HeaterRange.High && outputPercent >= 100.0))
            {
                this.heaterFullPowerTimer.Restart();
                return;
            }
            // The comparison is strict. With a 60-second limit and one update per second, the
            // first event comes on the first full-power update after 60 seconds have elapsed. Each
            // later full-power update raises it again, because the timer is not restarted here.
            if (this.heaterFullPowerTimer.Elapsed > this.fullPowerDuration)
            {
                Loop loop = this.temperatureControllerConfiguration.Loops[this.key];
                string channel = loop.Output.Channel;
                // The reading is converted from the input's preferred units to SI, so subscribers
                // always receive SI temperature.
                double temperature = loop.Input.PreferredUnits.ConvertToSi(loopMeasurement.InputMeasurement.TemperatureInPreferredUnits);
                // The configured limit is passed on, not the measured Elapsed time.
                this.OnHeaterFullPowerDetected(new HeaterFullPowerEventArgs(this.key, channel, temperature, this.fullPowerDuration));
            }
        }
    }
}
