using System;
using System.Threading;
using System.Threading.Tasks;
using PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    /// <summary>
    /// Provides methods for waiting for the sample loop temperature to fall within a range.
    /// </summary>
    public class WaitForTemperatureTaskService : IWaitForTemperatureTaskService
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new instance of a <see cref="WaitForTemperatureTaskService"/>.
        /// </summary>
        /// <param name="monitor">The temperature monitor.</param>
        /// <param name="temperatureControllerConfiguration">The temperature controller configuration.</param>
        public WaitForTemperatureTaskService(IMonitor monitor, ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.monitor = monitor;
            this.sampleLoop = temperatureControllerConfiguration.SampleLoop;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Asynchronously wait until the sample loop temperature falls within the specified range.
        /// </summary>
        /// <param name="minTemperatureInPreferredUnits">The lower bound of the range.</param>
        /// <param name="maxTemperatureInPreferredUnits">The upper bound of the range.</param>
        /// <param name="progress">The progress callback.</param>
        /// <param name="cancellationToken">The cancellation token to use to cancel waiting for the temperature.</param>
        /// <returns>An awaitable <see cref="Task"/> that represents the asynchronous operation.</returns>
        public Task<double> WaitUntilTemperatureFallsWithinRangeAsync(
            double minTemperatureInPreferredUnits, double maxTemperatureInPreferredUnits, IProgress<ProgressEventArgs> progress,
            CancellationToken cancellationToken)
        {
            // State is held in fields, so only one wait can be active per instance; a new call
            // replaces the previous one.
            this.min = minTemperatureInPreferredUnits;
            this.max = maxTemperatureInPreferredUnits;

            this.progressCallBack = progress;

            this.taskCompletionSource = new TaskCompletionSource<double>();

            isFirstEstimate = true;
            // The handler is subscribed after all the state it reads has been initialised.
            monitor.TemperatureMeasurementsUpdated += Monitor_TemperatureMeasurementsUpdated;

            // Registered last: a token that is already cancelled runs Canceled at once, which
            // cancels the task and removes the handler. Stop disposes the registration, so an
            // earlier wait's token cannot cancel a later wait.
            cancellationTokenRegistration = cancellationToken.Register(Canceled);

            return taskCompletionSource.Task;
        }

        #endregion

        #region Private Methods

        private void Stop()
        {
            // remove the handler when the wait is over
            monitor.TemperatureMeasurementsUpdated -= Monitor_TemperatureMeasurementsUpdated;
            cancellationTokenRegistration.Dispose();
        }

        private void Canceled()
        {
            taskCompletionSource?.TrySetCanceled();

            Stop();
        }

        private void Monitor_TemperatureMeasurementsUpdated(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            // An exception is thrown if the sample loop key is missing from the snapshot; invalid
            // readings are skipped without reporting progress.
            var inputMeasurement = e.TemperatureControllerMeasurement.LoopMeasurements[sampleLoop].InputMeasurement;
            if (inputMeasurement.Status != TemperatureSensorStatus.Valid)
                return;
            var currentValue = inputMeasurement.TemperatureInPreferredUnits;
            if (min <= currentValue && currentValue <= max)
            {
                // TrySetResult leaves alone a task already completed by an earlier in-range reading
                // or by cancellation.
                taskCompletionSource.TrySetResult(currentValue);

                Stop();
            }

            var lessThanMin = currentValue < min;
            if (isFirstEstimate)
            {
                // Below range, progress counts up from the current temperature to min; above
                // range, goal is the distance to fall, current minus max, measured from the
                // starting value.
                goal = lessThanMin ? min : currentValue - max;
                initial = lessThanMin ? currentValue : 0.0;
                lastCurrentValue = initial;
                starting = currentValue;
                isFirstEstimate = false;
            }

            var diff = lessThanMin ? (currentValue) : (starting - currentValue);
            // Reported progress never moves backwards; for example, readings of 10 and then 9 both
            // report 10.
            lastCurrentValue = Math.Max(lastCurrentValue, diff);
            var remaining = goal - diff;
            var estimate = string.Empty;
            // The time estimate is shown only when the drift points toward the range and the time
            // fits a TimeSpan; otherwise it stays empty.
            var minutes = Math.Abs(remaining / inputMeasurement.DriftPerMinute);
            if (((lessThanMin && inputMeasurement.DriftPerMinute > 0) ||
                (!lessThanMin && inputMeasurement.DriftPerMinute < 0)) && minutes < TimeSpan.MaxValue.TotalMinutes)
            {
                // For example, 30 degrees remaining at 2 degrees per minute gives 15 minutes,
                // shown as "00:15:00"; 24 hours or more stay in the hours, as "30:00:00".
                var time = TimeSpan.FromMinutes(minutes);
                estimate = $@"{(int)time.TotalHours:00}:{time:mm\:ss}";
            }
            progressCallBack?.Report(new ProgressEventArgs(goal, initial, lastCurrentValue, estimate));
        }
        #endregion

        #region Private Fields

        private readonly IMonitor monitor;
        private readonly string sampleLoop;

        private TaskCompletionSource<double> taskCompletionSource;
        private CancellationTokenRegistration cancellationTokenRegistration;

        private double min;
        private double max;
        private bool isFirstEstimate;
        private double initial;
        private double goal;
        private double starting;
        private double lastCurrentValue;
        private IProgress<ProgressEventArgs> progressCallBack;
        #endregion
    }
}
