/*
 * Watches temperature measurements from a monitor and reports when one input has settled at a
 * loop's setpoint, or when the settle timeout has passed. SetKey must run before Start, because
 * Start and the handler read the loop and criteria table it caches. Start subscribes to the
 * monitor's update event and starts a timeout clock. Each valid reading is then checked against
 * the criteria domain for the setpoint: first for timeout, then for the band, then for drift.
 * Either outcome stops the detector and raises TemperatureSettled.
 */
using System;
using System.Diagnostics;
using PrisaDex.DomainControllers;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    public class SettleDetector : ISettleDetector, IRequiresKey
    {
        #region Private Fields

        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IMonitor monitor;
        private readonly ITimestamp timestamp;

        private string key;
        private Loop loop;
        /// <summary>
        /// Holds the settle criteria that the handler looks up by the destination setpoint on each
        /// valid reading.
        /// </summary>
        private SettleCriteriaDomainTable settleCriteriaDomainTable;
        private string inputToDetectSettle;
        private TemperatureUnits preferredUnits;
        private double destinationSetpoint;
        private Stopwatch timeoutStopwatch;
        /// <summary>
        /// Read on each reading, so a change through SetRampMode takes effect on the next valid
        /// measurement.
        /// </summary>
        private TemperatureRampMode rampMode;

        private bool disposed;

        #endregion

        #region Public events

        public event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        #endregion

        #region Constructor

        public SettleDetector(ITemperatureControllerConfiguration temperatureControllerConfiguration, IMonitor monitor, ITimestamp timestamp)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.monitor = monitor;
            this.timestamp = timestamp;
        }

        #endregion

        #region Public properties

        public bool IsRunning { get; private set; }

        #endregion

        #region Public methods

        public void SetKey(string newKey)
        {
            key = newKey;

            // Caches the loop and its criteria table so Start and the handler need no further
            // lookup by key.
            loop = temperatureControllerConfiguration.Loops[key];
            settleCriteriaDomainTable = loop.SettleCriteriaDomainTable;
        }

        public void Start()
        {
            inputToDetectSettle = loop.InputToDetectSettle;
            // An unset settle input falls back to the loop's own key, so that key must then also
            // name an input in the configuration.
            if (string.IsNullOrEmpty(inputToDetectSettle))
            {
                inputToDetectSettle = key;
            }

            var inputDetectingSettle = temperatureControllerConfiguration.GetInput(inputToDetectSettle);
            preferredUnits = inputDetectingSettle.PreferredUnits;

            // The timeout counts from Start, not from SetKey or the first reading.
            timeoutStopwatch = Stopwatch.StartNew();
            destinationSetpoint = loop.SetpointToDetectSettle;

            // The handler returns early until IsRunning is set on the next line, so a reading
            // arriving between the two is ignored.
            monitor.TemperatureMeasurementsUpdating += Monitor_TemperatureMeasurementsUpdating;

            IsRunning = true;
        }

        public void Stop()
        {
            // Returning when not running lets Dispose and both settle paths call Stop without
            // checking state first.
            if (IsRunning == false)
            {
                return;
            }

            IsRunning = false;
            timeoutStopwatch.Reset();
            monitor.TemperatureMeasurementsUpdating -= Monitor_TemperatureMeasurementsUpdating;
        }

        public void SetRampMode(TemperatureRampMode rampModeIn)
        {
            rampMode = rampModeIn;
        }

        #endregion

        #region Disposing

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path stops the detector and marks it disposed; a call with false
        /// leaves both untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();

                disposed = true;
            }
        }

        #endregion

        #region Event triggers

        protected virtual void OnTemperatureSettled(TemperatureSettledEventArgs e)
        {
            TemperatureSettled?.Invoke(this, e);
        }

        #endregion

        #region Event handlers

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            if (IsRunning == false)
            {
                return;
            }

            var inputMeasurement = e.TemperatureControllerMeasurement.GetInputMeasurement(inputToDetectSettle);
            // Readings without Valid status are skipped entirely, so they neither settle nor trigger
            // the timeout.
            if (inputMeasurement.Status != TemperatureSensorStatus.Valid)
            {
                return;
            }

            // The domain depends on the fixed destination setpoint, not the current reading, so
            // the same criteria apply throughout a run.
            var settleCriteriaDomain = settleCriteriaDomainTable.GetDomain(destinationSetpoint);
            // The converted reading is compared directly with the setpoint and band, so those are
            // expected in the same units.
            var currentTemperatureInKelvin = preferredUnits.ConvertToSi(inputMeasurement.TemperatureInPreferredUnits);
            
            // Timeout wins over the band check: with a 30 minute limit, the first valid reading
            // strictly after 30 minutes ends the run with isTimeout true, even if it is in band.
            if (timeoutStopwatch.Elapsed > TimeSpan.FromMinutes(settleCriteriaDomain.TimeoutInMinutes))
            {
                // Stopping before raising the event means later updates find IsRunning false and
                // cannot raise it again.
                Stop();

                var eventArgs = new TemperatureSettledEventArgs(
                    inputToDetectSettle,
                    destinationSetpoint,
                    currentTemperatureInKelvin,
                    timestamp.SystemTimestamp,
                    settleCriteriaDomain,
                    isTimeout: true);

                OnTemperatureSettled(eventArgs);

                return;
            }

            // Bounds are inclusive: with setpoint 300 and band 0.5, readings from 299.5 to 300.5
            // go on to the drift check.
            var lowSetpoint = destinationSetpoint - settleCriteriaDomain.PlusMinusSettleBandDegrees;
            var highSetpoint = destinationSetpoint + settleCriteriaDomain.PlusMinusSettleBandDegrees;

            if (currentTemperatureInKelvin < lowSetpoint ||
                currentTemperatureInKelvin > highSetpoint)
            {
                return;
            }

            double allowableDrift;
            if (rampMode == TemperatureRampMode.Fast)
            {
                allowableDrift = settleCriteriaDomain.FastModeDriftPerMinute;
            }
            else
            {
                allowableDrift = settleCriteriaDomain.DriftPerMinute;
            }

            // Rising and falling drift count alike, and the test is strict: with a limit of 0.01,
            // a drift of 0.01 or -0.01 does not settle.
            if (Math.Abs(inputMeasurement.DriftPerMinute) < allowableDrift)
            {
                Stop();

                var eventArgs = new TemperatureSettledEventArgs(
                    inputToDetectSettle, 
                    destinationSetpoint,
                    currentTemperatureInKelvin,
                    timestamp.SystemTimestamp,
                    settleCriteriaDomain,
                    isTimeout: false);

                OnTemperatureSettled(eventArgs);
            }
        }

        #endregion
    }
}
