/*
 * Drives one temperature control loop to a target and reports the outcome, either by blocking the
 * caller or through a task. A go-to call records start values, lets the derived class start the
 * loops, then waits until something finishes it: the Settling to Settled transition for a
 * temperature, Ramping to Waiting for a setpoint, a cancellation, a sensor or heater error, or
 * TurnOff. The calling thread and the loop event handlers share the wait event, the pending task,
 * the cancellation registration and the pending exception, and FinishGoToTask is where they meet.
 * Each monitor update refreshes the cached readings that supply start and finish values.
 */
namespace PrisaDex
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Errors;
    using Logging;
    using MLInfrastructure.Enums;
    using MLInfrastructure.Interfaces;
    using StateMachines;
    using TemperatureMonitor;

    /// <summary>
    /// Derived classes supply only StartLoops; waiting, finishing, result building and event
    /// forwarding all happen here.
    /// </summary>
    public abstract class LoopController : ILoopController, IDisposable
    {
        #region Fields

        /// <summary>
        /// Polled by TurnOff to wait until a blocking go-to has released its wait event.
        /// </summary>
        private readonly IWaiter waiter;

        private readonly IMonitor monitor;

        private readonly IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator;

        private readonly IGoToTemperatureResultLogger goToTemperatureResultLogger;

        /// <summary>
        /// Key of the input whose measurement supplies start and finish temperatures: the loop's
        /// settle-detect input, or the loop's own key when that is empty.
        /// </summary>
        private readonly string sampleKey;

        private readonly string configurationFileName;

        /// <summary>
        /// Last result built, by the settled event for a temperature or by the Ramping to Waiting
        /// transition for a setpoint; it is what a finished go-to returns or logs, and it may still
        /// hold an earlier go-to's result.
        /// </summary>
        private GoToTemperatureResult goToTemperatureResult;

        /// <summary>
        /// Non-null only while a blocking go-to runs; TurnOff waits for GoToTarget's finally block
        /// to set it back to null.
        /// </summary>
        private ManualResetEventSlim manualResetEventSlim;

        /// <summary>
        /// Non-null only while an async go-to is pending; whichever of FinishGoToTask or Canceled
        /// takes it first clears it, so it completes once.
        /// </summary>
        private TaskCompletionSource<GoToTemperatureResult> taskCompletionSource;

        private CancellationTokenRegistration cancellationTokenRegistration;

        /// <summary>
        /// Error to report when the go-to finishes: thrown on the blocking path or set on the
        /// pending task.
        /// </summary>
        private Exception exception;

        /// <summary>
        /// Chooses which state transition finishes a go-to in Loop_StateChanged.
        /// </summary>
        private bool isTargetSetpoint;

        /// <summary>
        /// Latest monitor readings, cached for start and finish values; null until the first
        /// monitor update.
        /// </summary>
        private InputMeasurement sampleInputMeasurement;

        private OutputMeasurement outputMeasurement;

        private DateTime startDateTime;

        /// <summary>
        /// These keep their previous values, zero at first, when no measurement has arrived yet.
        /// </summary>
        private double startTemperatureInPreferredUnits;

        private double startSetpointInPreferredUnits;

        private TimeSpan estimatedDuration;

        private bool disposed;

        #endregion

        #region Constructor

        protected LoopController(
            IWaiter waiter,
            IMonitor monitor,
            IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator,
            IGoToTemperatureResultLogger goToTemperatureResultLogger,
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            string key)
        {
            this.waiter = waiter;
            this.monitor = monitor;
            this.goToTemperatureTimeEstimator = goToTemperatureTimeEstimator;
            this.goToTemperatureResultLogger = goToTemperatureResultLogger;
            AccessKey = key;
            // The loop is looked up by the same key that later selects this loop's output
            // measurement from each monitor update.
            Loop = temperatureControllerConfiguration.Loops[key];
            configurationFileName = temperatureControllerConfiguration.Filename;

            sampleKey = Loop.InputToDetectSettle;
            if (string.IsNullOrEmpty(sampleKey))
            {
                sampleKey = key;
            }

            PreferredUnits = Loop.Input.PreferredUnits;

            // These subscriptions are removed in Dispose; until then the loop and the monitor hold
            // references to this controller through its handlers.
            Loop.TemperatureSettled += Loop_TemperatureSettled;
            Loop.StateChanged += Loop_StateChanged;
            Loop.SensorErrorDetected += Loop_SensorErrorDetected;
            Loop.HeaterErrorDetected += Loop_HeaterErrorDetected;
            Loop.UnexpectedHeaterOffDetected += Loop_UnexpectedHeaterOffDetected;
            Loop.HeaterFullPowerDetected += Loop_HeaterFullPowerDetected;

            this.monitor.TemperatureMeasurementsUpdating += Monitor_TemperatureMeasurementsUpdating;
        }

        #endregion

        #region Events
        /// <summary>
        /// Each event is re-raised from the matching loop event after this controller's own
        /// handling; for errors, only after the pending go-to has been released.
        /// </summary>
        public event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<GoToTemperatureCanceledEventArgs> GoToTemperatureCanceled;

        public event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        public event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        public event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        public event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        #endregion

        #region Properties

        /// <summary>
        /// Holds the loop's last reported state and is stamped onto each monitor measurement.
        /// </summary>
        public MCSPlatformCommon.Drivers.TemperatureControlState ControlState { get; private set; }

        public string AccessKey { get; }

        public ILoop Loop { get; }

        protected TemperatureUnits PreferredUnits { get; set; }

        #endregion

        #region Methods

        public GoToTemperatureResult GoToTemperature(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            // Cleared before starting so the state handler waits for Settled rather than
            // Waiting.
            isTargetSetpoint = false;
            // Records start time, start readings and estimated duration for the result that is
            // logged once the loop settles.
            PrepareForLoggingControlResult(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute);

            return GoToTarget(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute, cancellationToken);
        }

       /// <summary>
       /// Same as the overload above, but passes the data acquisition flag to StartLoops; the other
       /// paths always pass false.
       /// </summary>
       public GoToTemperatureResult GoToTemperature(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken,
            bool isDataAcquisitionInProgress)
        {
            isTargetSetpoint = false;
            PrepareForLoggingControlResult(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute);

            return GoToTarget(
                temperatureInPreferredUnits,
                rampMode,
                rampRateInDegreesPerMinute,
                cancellationToken,
                isDataAcquisitionInProgress);
        }

        public GoToTemperatureResult GoToSetpoint(
            double setpointInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            // No start values are recorded here; the setpoint result built on Ramping to Waiting
            // carries only finish values.
            isTargetSetpoint = true;
            return GoToTarget(setpointInPreferredUnits, rampMode, rampRateInDegreesPerMinute, cancellationToken);
        }

        public Task<GoToTemperatureResult> GoToTemperatureAsync(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            isTargetSetpoint = false;
            PrepareForLoggingControlResult(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute);

            return GoToTargetAsync(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute, cancellationToken);
        }

        public Task<GoToTemperatureResult> GoToSetpointAsync(
            double setpointInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            isTargetSetpoint = true;
            return GoToTargetAsync(setpointInPreferredUnits, rampMode, rampRateInDegreesPerMinute, cancellationToken);
        }

        /// <summary>
        /// Passing an exception makes a blocked go-to throw it and faults a pending task; with
        /// none, the go-to returns the last result built. The final wait blocks until no blocking
        /// go-to still holds its wait event.
        /// </summary>
        public virtual void TurnOff(Exception ex = null)
        {
            exception = ex;
            FinishGoToTask();

            Loop.TurnOff();

            WaitUntilGoToTaskFinishes();
        }

        public virtual void Stop()
        {
            Loop.Stop();
        }

        public virtual void Pause()
        {
            Loop.Pause();
        }

        public virtual void Resume()
        {
            Loop.Resume();
        }

        #endregion

        #region IDisposable support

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

            // Only unsubscribes from events; disposed is set only on this branch, so a call with
            // false leaves it unset.
            if (disposing)
            {
                Loop.TemperatureSettled -= Loop_TemperatureSettled;
                Loop.StateChanged -= Loop_StateChanged;
                Loop.SensorErrorDetected -= Loop_SensorErrorDetected;
                Loop.HeaterErrorDetected -= Loop_HeaterErrorDetected;
                Loop.UnexpectedHeaterOffDetected -= Loop_UnexpectedHeaterOffDetected;
                Loop.HeaterFullPowerDetected -= Loop_HeaterFullPowerDetected;

                monitor.TemperatureMeasurementsUpdating -= Monitor_TemperatureMeasurementsUpdating;

                disposed = true;
            }
        }

        #endregion

        #region Methods

        protected virtual void OnTemperatureSettled(TemperatureSettledEventArgs e)
        {
            TemperatureSettled?.Invoke(this, e);
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        protected virtual void OnGoToTemperatureCanceled(GoToTemperatureCanceledEventArgs e)
        {
            GoToTemperatureCanceled?.Invoke(this, e);
        }

        protected virtual void OnSensorErrorDetected(SensorErrorEventArgs e)
        {
            SensorErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterErrorDetected(HeaterErrorEventArgs e)
        {
            HeaterErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnUnexpectedHeaterOffDetected(UnexpectedHeaterOffEventArgs e)
        {
            UnexpectedHeaterOffDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterFullPowerDetected(HeaterFullPowerEventArgs e)
        {
            HeaterFullPowerDetected?.Invoke(this, e);
        }

        /// <summary>
        /// A derived class starts the hardware loops here; the wait event or task already exists,
        /// so an error reported through the loop events during start is captured.
        /// </summary>
        protected abstract void StartLoops(double temperatureInPreferredUnits, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress);

        /// <summary>
        /// Runs on the thread that cancels the token, or inside Register when the token is already
        /// canceled. It stops the loop, cancels any pending task before FinishGoToTask can complete
        /// it, and reports the setpoint from the last monitor update. The blocking path needs no
        /// release here, because its Wait observes the same token.
        /// </summary>
        protected virtual void Canceled()
        {
            Loop.Stop();

            taskCompletionSource?.TrySetCanceled();
            taskCompletionSource = null;

            DisposeCancellationTokenRegistration();

            OnGoToTemperatureCanceled(new GoToTemperatureCanceledEventArgs(outputMeasurement.SetpointInPreferredUnits));
        }

        /// <summary>
        /// The exception is set before the go-to is released, so the woken caller sees it, and the
        /// event is raised only afterwards. Arguments of any other type leave the exception as it
        /// was and raise nothing, yet still finish the go-to.
        /// </summary>
        protected void AbortTaskAndRaise(EventArgs e)
        {
            switch (e)
            {
                case SensorErrorEventArgs sensorErrorEventArgs:
                    exception = sensorErrorEventArgs.GetException();
                    break;

                case HeaterErrorEventArgs heaterErrorEventArgs:
                    exception = heaterErrorEventArgs.GetException();
                    break;

                case HeaterFullPowerEventArgs heaterFullPowerEventArgs:
                    exception = heaterFullPowerEventArgs.GetException();
                    break;

                case UnexpectedHeaterOffEventArgs unexpectedHeaterOffEventArgs:
                    exception = unexpectedHeaterOffEventArgs.GetException();
                    break;
            }

            FinishGoToTask();

            switch (e)
            {
                case SensorErrorEventArgs sensorErrorEventArgs:
                    OnSensorErrorDetected(sensorErrorEventArgs);
                    break;

                case HeaterErrorEventArgs heaterErrorEventArgs:
                    OnHeaterErrorDetected(heaterErrorEventArgs);
                    break;

                case HeaterFullPowerEventArgs heaterFullPowerEventArgs:
                    OnHeaterFullPowerDetected(heaterFullPowerEventArgs);
                    break;

                case UnexpectedHeaterOffEventArgs unexpectedHeaterOffEventArgs:
                    OnUnexpectedHeaterOffDetected(unexpectedHeaterOffEventArgs);
                    break;
            }
        }

        #endregion

        #region Helpers

        private GoToTemperatureResult GoToTarget(
            double targetInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken,
            bool isDataAcquisitionInProgress = false)
        {
            // Cleared and made before the loops start, so a fault raised while starting sets the
            // event and is thrown below.
            exception = null;
            manualResetEventSlim = new ManualResetEventSlim();

            try
            {
                StartLoops(targetInPreferredUnits, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
                // Registered only after StartLoops returns; the Wait below also observes the token
                // on its own.
                cancellationTokenRegistration = cancellationToken.Register(Canceled);

                // Returns once FinishGoToTask sets the event; if the token is canceled first it
                // throws OperationCanceledException, and the finally block still runs.
                manualResetEventSlim.Wait(cancellationToken);

                if (exception != null)
                {
                    // Rethrown on the caller's thread; it was set by AbortTaskAndRaise or TurnOff
                    // before the event was set.
                    throw exception;
                }
            }
            finally
            {
                // Nulling the event after disposal is what lets TurnOff's wait return.
                DisposeCancellationTokenRegistration();

                manualResetEventSlim.Dispose();
                manualResetEventSlim = null;
            }

            // For a temperature this is the result built by the last settled event; for a
            // setpoint, the one built on Ramping to Waiting.
            return goToTemperatureResult;
        }

        private Task<GoToTemperatureResult> GoToTargetAsync(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            // Cleared and made before starting, so a fault raised while starting, or a token
            // already canceled, completes the task.
            exception = null;
            taskCompletionSource = new TaskCompletionSource<GoToTemperatureResult>();
            var task = taskCompletionSource.Task;

            StartLoops(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute, false);
            // A token that is already canceled runs Canceled inside this call, so the returned
            // task is canceled unless a loop event completed it during start.
            cancellationTokenRegistration = cancellationToken.Register(Canceled);

            return task;
        }

        /// <summary>
        /// Start values come from the last monitor update. Both readings are converted from
        /// preferred units to kelvin for the estimator, and the seconds it returns become the
        /// estimated duration.
        /// </summary>
        private void PrepareForLoggingControlResult(double temperatureInPreferredUnits, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute)
        {
            startDateTime = DateTime.Now;

            if (sampleInputMeasurement != null)
            {
                startTemperatureInPreferredUnits = sampleInputMeasurement.TemperatureInPreferredUnits;
            }

            if (outputMeasurement != null)
            {
                startSetpointInPreferredUnits = outputMeasurement.SetpointInPreferredUnits;
            }

            var startTemperatureInKelvin = PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, startTemperatureInPreferredUnits);
            var finishTemperatureInKelvin = PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, temperatureInPreferredUnits);

            estimatedDuration = TimeSpan.FromSeconds(goToTemperatureTimeEstimator.EstimateTimeToGoToTemperature(startTemperatureInKelvin, finishTemperatureInKelvin, rampMode, rampRateInDegreesPerMinute));
        }

        /// <summary>
        /// The previous state is read before ControlState is overwritten, because a finish is a
        /// transition and not a state. For a temperature, Settling then Settled finishes the go-to,
        /// logs the result built by the settled event and stops the loop, while Ramping then
        /// Settled finishes nothing.
        /// </summary>
        private void Loop_StateChanged(object sender, StateChangedEventArgs e)
        {
            var previousControlState = ControlState;

            ControlState = e.ControlState;

            if (isTargetSetpoint)
            {
                if (previousControlState == MCSPlatformCommon.Drivers.TemperatureControlState.Ramping &&
                    ControlState == MCSPlatformCommon.Drivers.TemperatureControlState.Waiting)
                {
                    CreateGoToTemperatureResult();
                    FinishGoToTask();
                }
            }
            else
            {
                if (previousControlState == MCSPlatformCommon.Drivers.TemperatureControlState.Settling &&
                    ControlState == MCSPlatformCommon.Drivers.TemperatureControlState.Settled)
                {
                    FinishGoToTask();
                    goToTemperatureResultLogger.Log(goToTemperatureResult);
                    Loop.Stop();
                }
            }

            // Forwarded after any finish, so subscribers see the go-to already released.
            OnStateChanged(e);
        }

        /// <summary>
        /// Setpoint results carry only the finish time, the units and the last monitor readings.
        /// </summary>
        private void CreateGoToTemperatureResult()
        {
            goToTemperatureResult = new GoToTemperatureResult
                                        {
                                            FinishDateTime = DateTime.Now,
                                            PreferredUnits = PreferredUnits,
                                            FinishSetpointInPreferredUnits = outputMeasurement.SetpointInPreferredUnits,
                                            FinishTemperatureInPreferredUnits = sampleInputMeasurement.TemperatureInPreferredUnits
                                        };
        }

        /// <summary>
        /// Builds the result from the event's kelvin readings, then forwards the event unchanged.
        /// </summary>
        private void Loop_TemperatureSettled(object sender, TemperatureSettledEventArgs e)
        {
            CreateGoToTemperatureResult(e);

            OnTemperatureSettled(e);
        }

        /// <summary>
        /// ActualDuration uses the event's own timestamp, so a go-to started 90 s before that
        /// timestamp reports 90 s however late this handler runs; FinishDateTime uses the handler's
        /// clock.
        /// </summary>
        private void CreateGoToTemperatureResult(TemperatureSettledEventArgs e)
        {           
            var setpointInPreferredUnits = TemperatureUnits.Kelvin.ConvertTo(PreferredUnits, e.Setpoint);
            var temperatureInPreferredUnits = TemperatureUnits.Kelvin.ConvertTo(PreferredUnits, e.Temperature);
            
            goToTemperatureResult = new GoToTemperatureResult
                                        {
                                            ConfigurationFilename = configurationFileName,
                                            StartDateTime = startDateTime,
                                            StartTemperatureInPreferredUnits = startTemperatureInPreferredUnits,
                                            StartSetpointInPreferredUnits = startSetpointInPreferredUnits,
                                            FinishDateTime = DateTime.Now,
                                            EstimatedDuration = estimatedDuration,
                                            ActualDuration = e.DateTime - startDateTime,
                                            SettleCriteria = e.SettleCriteriaDomain,
                                            PreferredUnits = PreferredUnits,
                                            FinishSetpointInPreferredUnits = setpointInPreferredUnits,
                                            FinishTemperatureInPreferredUnits = temperatureInPreferredUnits,
                                            IsTimeout = e.IsTimeout
                                        };
        }

        /// <summary>
        /// Serves both paths: sets the blocking event if any and completes the async task once,
        /// clearing it first so a later event cannot complete it again and a go-to that the
        /// completed caller starts at once keeps its own task.
        /// </summary>
        private void FinishGoToTask()
        {
            // Releases a blocked GoToTarget; when no blocking go-to is running this does nothing.
            manualResetEventSlim?.Set();

            var task = taskCompletionSource;
            taskCompletionSource = null;

            // A task already canceled on the token's thread is left as it is.
            if (exception != null)
            {
                task?.TrySetException(exception);
            }
            else
            {
                task?.TrySetResult(goToTemperatureResult);
            }

            // Disposing the registration here stops a later cancel from reaching Canceled for a
            // go-to that has already finished.
            DisposeCancellationTokenRegistration();
        }

        private void Loop_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            // A sensor error also turns the loop off before the go-to is released; the heater
            // handlers leave the loop as it is.
            Loop.TurnOff();
            AbortTaskAndRaise(e);
        }

        private void Loop_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            AbortTaskAndRaise(e);
        }

        private void Loop_UnexpectedHeaterOffDetected(object sender, UnexpectedHeaterOffEventArgs e)
        {
            AbortTaskAndRaise(e);
        }

        private void Loop_HeaterFullPowerDetected(object sender, HeaterFullPowerEventArgs e)
        {
            AbortTaskAndRaise(e);
        }

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            // Stamps this controller's state onto the outgoing measurement, then caches the
            // readings used for start and finish values.
            e.TemperatureControllerMeasurement.ControlState = ControlState;

            sampleInputMeasurement = e.TemperatureControllerMeasurement.GetInputMeasurement(sampleKey);
            // The output always belongs to this loop's key, while the input is selected by
            // sampleKey.
            outputMeasurement = e.TemperatureControllerMeasurement.LoopMeasurements[AccessKey].OutputMeasurement;
        }

        private void WaitUntilGoToTaskFinishes()
        {
            // The token comes from a source nothing cancels, so this waits until GoToTarget's
            // finally block nulls the event.
            waiter.WaitUntil(() => manualResetEventSlim == null, new CancellationTokenSource().Token);
        }

        private void DisposeCancellationTokenRegistration()
        {
            // Disposing a default or already disposed registration does nothing, which lets every
            // finishing path call this.
            cancellationTokenRegistration.Dispose();
        }

        #endregion
    }
}
