/*
 * Polls the temperature controller on a timer. Each measurement updates drift, is kept for key
 * lookups, raises an event before and after it is stored, and is logged. Start takes one
 * measurement synchronously, then subscribes and starts the scheduler at the configured interval;
 * each tick measures through Execute unless monitoring has stopped. A communication failure during
 * a tick stops monitoring, disposes the communicator and raises the error event. Other failures
 * end the scheduler's task and come back through TaskCompleted to the same event. Stop unhooks the
 * scheduler and waits up to one interval for a tick in progress.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using PrisaDex.Logging;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.TemperatureMonitor
{
    public class Monitor : IMonitor
    {
        private readonly ICommunicator communicator;
        private readonly IMonitorQuery monitorQuery;
        private readonly ISingleThreadedTimerScheduler timerScheduler;
        private readonly IDriftUpdater driftUpdater;
        private readonly ITemperatureLogger temperatureLogger;
        /// <summary>
        /// Reset at the start of each tick and Set at its end. Stop waits on it so it does not
        /// return in the middle of a tick.
        /// </summary>
        private readonly ManualResetEventSlim manualResetEventSlim;
        /// <summary>
        /// Null until the first non-empty measurement is stored, so the Get methods return null
        /// before then.
        /// </summary>
        private TemperatureControllerMeasurement latestMeasurement;
        /// <summary>
        /// True while no stored measurement has carried a user measurement yet. It decides when the
        /// header is logged a second time.
        /// </summary>
        private bool isFirstUserMeasurement;
        private bool isRunning;
        private bool disposed;

        public Monitor(ICommunicator communicator, IMonitorQuery monitorQuery,
            ISingleThreadedTimerScheduler timerScheduler, IDriftUpdater driftUpdater,
            ITemperatureLogger temperatureLogger, ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.communicator = communicator;
            this.monitorQuery = monitorQuery;
            this.timerScheduler = timerScheduler;
            this.driftUpdater = driftUpdater;
            this.temperatureLogger = temperatureLogger;
            MonitorIntervalMilliseconds = temperatureControllerConfiguration.MonitorIntervalMilliseconds;
            isFirstUserMeasurement = true;
            manualResetEventSlim = new ManualResetEventSlim();
        }

        public event EventHandler<TemperatureControllerMeasurementEventArgs> TemperatureMeasurementsUpdating;
        public event EventHandler<TemperatureControllerMeasurementEventArgs> TemperatureMeasurementsUpdated;
        public event ErrorEventHandler ErrorDetectedWhileMonitoring;

        public int MonitorIntervalMilliseconds { get; }

        public Func<string, InputReading, double> ExternalDriftCalculator
        {
            get => driftUpdater.ExternalDriftCalculator;
            set => driftUpdater.ExternalDriftCalculator = value;
        }

        public void Start()
        {
            timerScheduler.TimerElapsed += TimerScheduler_TimerElapsed;
            // The first measurement runs at once on the caller's thread, so its exceptions,
            // communication errors included, reach the caller of Start rather than the error
            // event.
            Execute();
            timerScheduler.TaskCompleted += TimerScheduler_TaskCompleted;
            timerScheduler.Start(MonitorIntervalMilliseconds);
            // This is set after the scheduler starts; a tick that arrived before this line would
            // return without measuring.
            isRunning = true;
        }

        public void Stop()
        {
            isRunning = false;
            timerScheduler.TimerElapsed -= TimerScheduler_TimerElapsed;
            timerScheduler.TaskCompleted -= TimerScheduler_TaskCompleted;
            timerScheduler.Stop();
            // The event starts unset, so a Stop before any tick has finished waits the full
            // interval; after a completed tick it returns at once. Wait's result is ignored, so a
            // tick still running after the interval is not waited for any longer.
            manualResetEventSlim.Wait(MonitorIntervalMilliseconds);
        }

        public InputMeasurement GetLatestInputMeasurement(string key)
        {
            return latestMeasurement?.GetInputMeasurement(key);
        }

        public OutputMeasurement GetLatestOutputMeasurement(string key)
        {
            return latestMeasurement?.LoopMeasurements[key].OutputMeasurement;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Stopping first may block for up to one interval before the scheduler and the
                // event are disposed.
                Stop();
                timerScheduler.Dispose();
                manualResetEventSlim.Dispose();
                disposed = true;
            }
        }

        protected virtual void OnTemperatureMeasurementsUpdating(TemperatureControllerMeasurementEventArgs e)
        {
            TemperatureMeasurementsUpdating?.Invoke(this, e);
        }

        protected virtual void OnTemperatureMeasurementsUpdated(TemperatureControllerMeasurementEventArgs e)
        {
            TemperatureMeasurementsUpdated?.Invoke(this, e);
        }

        protected virtual void OnErrorDetectedWhileMonitoring(ErrorEventArgs e)
        {
            ErrorDetectedWhileMonitoring?.Invoke(this, e);
        }

        private void TimerScheduler_TaskCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A task that only ended by cancellation has no error and raises nothing.
            if (e.Error != null)
            {
                OnErrorDetectedWhileMonitoring(new ErrorEventArgs(e.Error));
            }
        }

        private void TimerScheduler_TimerElapsed(object sender, EventArgs e)
        {
            // Only communication exceptions are caught here. Any other exception escapes into the
            // scheduler's loop, ends its task, and returns as ErrorDetectedWhileMonitoring through
            // TaskCompleted.
            try
            {
                if (!isRunning)
                {
                    return;
                }

                // Reset before Execute and Set after, even when it throws, lets Stop wait for a
                // tick in progress.
                manualResetEventSlim.Reset();
                try
                {
                    Execute();
                }
                finally
                {
                    manualResetEventSlim.Set();
                }
            }
            catch (InstrumentCommunicationException ex)
            {
                // By this point the finally block has set the event, so Stop's wait returns at
                // once even though it is called from inside the tick.
                Stop();
                communicator.Dispose();
                OnErrorDetectedWhileMonitoring(new ErrorEventArgs(ex));
            }
        }

        private void Execute()
        {
            var newMeasurement = monitorQuery.GetTemperatureControllerMeasurement();
            // An empty measurement is dropped entirely: no drift update, events, stored value or
            // log line.
            if (newMeasurement.LoopMeasurements.Count == 0)
            {
                return;
            }

            driftUpdater.UpdateDrift(newMeasurement);
            // Updating fires before the measurement is stored, so its handlers still get the
            // previous measurement from the Get methods.
            OnTemperatureMeasurementsUpdating(new TemperatureControllerMeasurementEventArgs(newMeasurement));

            // The header is logged once on the first stored measurement; one that already carries
            // user measurements needs no second header.
            if (latestMeasurement == null)
            {
                // HeaderText is set on the TemperatureLogger type rather than on the injected
                // logger instance, and then logged through the instance.
                TemperatureLogger.HeaderText = newMeasurement.HeaderText;
                temperatureLogger.Log(TemperatureLogger.HeaderText);
                isFirstUserMeasurement = newMeasurement.UserMeasurement == null;
            }

            // Example: if the first measurements lack a user part, their header is logged without
            // it. The first one that has a user measurement logs its header again, and the flag
            // then stays false.
            if (isFirstUserMeasurement && newMeasurement.UserMeasurement != null)
            {
                TemperatureLogger.HeaderText = newMeasurement.HeaderText;
                temperatureLogger.Log(TemperatureLogger.HeaderText);
                isFirstUserMeasurement = false;
            }

            latestMeasurement = newMeasurement;
            OnTemperatureMeasurementsUpdated(new TemperatureControllerMeasurementEventArgs(newMeasurement));
            // Each stored measurement is logged only after the Updated handlers return.
            temperatureLogger.Log(newMeasurement.ToString());
        }
    }
}
