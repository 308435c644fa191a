using System;
using PrisaDex.DomainControllers;
using PrisaDex.Errors;
using PrisaDex.Logging;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;
using TemperatureMonitor = PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    /// <summary>
    /// Provides methods to interact with the two loops on the 336 to reach target temperatures and perform state-based temperature control.
    /// </summary>
    public class TwoLoopController : LoopController
    {
        #region Constructors

        /// <summary>
        /// The base class drives the sample loop; the control loop is looked up separately and
        /// follows the sample setpoint plus an offset.
        /// </summary>
        public TwoLoopController(IWaiter waiter, TemperatureMonitor.IMonitor monitor, IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator,
            IGoToTemperatureResultLogger goToTemperatureResultLogger, ITemperatureControllerConfiguration temperatureControllerConfiguration)
            : base(waiter, monitor, goToTemperatureTimeEstimator, goToTemperatureResultLogger, temperatureControllerConfiguration, temperatureControllerConfiguration.SampleLoop)
        {
            // For the control loop, subscribe to the sensor and heater error events and heater range changed event.

            var controlLoopKey = temperatureControllerConfiguration.ControlLoop;
            // An exception is thrown if ControlLoop or SampleLoop is not a key in Loops.
            this.controlLoop = temperatureControllerConfiguration.Loops[controlLoopKey];
            this.controlLoop.SensorErrorDetected += ControlLoop_SensorErrorDetected;
            this.controlLoop.HeaterErrorDetected += ControlLoop_HeaterErrorDetected;
            this.controlLoop.UnexpectedHeaterOffDetected += ControlLoop_UnexpectedHeaterOffDetected;
            // Only the control loop watches for unexpected heater off and heater full power; the
            // sample loop reports only sensor and heater errors.
            this.controlLoop.HeaterFullPowerDetected += ControlLoop_HeaterFullPowerDetected;

            // For the sample loop, subscribe to the sensor and heater error events.
            this.sampleLoop = temperatureControllerConfiguration.Loops[temperatureControllerConfiguration.SampleLoop];
            this.sampleLoop.SensorErrorDetected += SampleLoop_SensorErrorDetected;
            this.sampleLoop.HeaterErrorDetected += SampleLoop_HeaterErrorDetected;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Turn off the heater and abort any active operation.
        /// </summary>
        /// <param name="ex">The exception that caused the heater to be turned off, if any.</param>
        public override void TurnOff(Exception ex = null)
        {
            // The control loop is acted on before the base class in TurnOff, Stop, Pause and
            // Resume, so both heaters change state together.
            this.controlLoop.TurnOff();
            base.TurnOff(ex);
        }

        /// <summary>
        /// Bypass method calls that turn off the heater and abort any active operation.
        /// </summary>
        public override void Stop()
        {
            this.controlLoop.Stop();
            base.Stop();
        }

        /// <summary>
        /// Bypass method calls that abort any active operation.
        /// </summary>
        public override void Pause()
        {
            this.controlLoop.Pause();
            base.Pause();
        }

        /// <summary>
        /// Bypass method calls that resume any paused operation.
        /// </summary>
        public override void Resume()
        {
            this.controlLoop.Resume();
            base.Resume();
        }

        #endregion

        #region Protected Methods

        protected override void StartLoops(double temperatureInPreferredUnits, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress = false)
        {
            var temperatureInSiUnits = TemperatureUnitsExtensions.ConvertToSi(PreferredUnits, temperatureInPreferredUnits);
            // The settle setpoint must be set before the ramp starts, so settle detection compares
            // against the new target.
            this.Loop.SetpointToDetectSettle = temperatureInSiUnits;
            this.Loop.StartRamp(temperatureInSiUnits, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);

            // The control loop is started after the sample loop and ramps at the same rate and
            // mode to an offset target.
            var controlLoopSetpoint = GetControlLoopDestinationSetpoint(temperatureInSiUnits);
            controlLoop.SetpointToDetectSettle = controlLoopSetpoint;
            controlLoop.StartRamp(controlLoopSetpoint, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
        }

        protected override void Canceled()
        {
            // Cancelling stops the control loop explicitly, because the base class handles only
            // the sample loop.
            controlLoop.Stop();
            base.Canceled();
        }

        #endregion

        #region Protected Overrides

        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless; unsubscribing twice is skipped.
            if (this.disposed) return;

            if (disposing)
            {
                // Get rid of managed resources that hold a reference to this object.

                this.controlLoop.SensorErrorDetected -= ControlLoop_SensorErrorDetected;
                this.controlLoop.HeaterErrorDetected -= ControlLoop_HeaterErrorDetected;
                this.controlLoop.UnexpectedHeaterOffDetected -= ControlLoop_UnexpectedHeaterOffDetected;
                this.controlLoop.HeaterFullPowerDetected -= ControlLoop_HeaterFullPowerDetected;

                this.sampleLoop.SensorErrorDetected -= SampleLoop_SensorErrorDetected;
                this.sampleLoop.HeaterErrorDetected -= SampleLoop_HeaterErrorDetected;

                this.disposed = true;
            }
            // The base Dispose is still called when disposing is false.
            base.Dispose(disposing);
        }
        #endregion

        #region Private Methods

        private double GetControlLoopDestinationSetpoint(double sampleLoopSetpoint)
        {
            var offset = 0.0;
            // A highest boundary of zero or less means that no offset table is configured, so the
            // offset is 0.
            if (controlLoop.SetpointOffsetDomainTable.HighestDomainBoundary > 0.0)
            {
                offset = controlLoop.SetpointOffsetDomainTable.GetDomain(sampleLoopSetpoint).Offset;
            }

            // For example, a sample setpoint of 300 with a domain offset of -5 gives a control
            // setpoint of 295.
            return (sampleLoopSetpoint + offset);
        }

        private void ControlLoop_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            // An error occurred on the control loop while we were waiting on the sample loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        private void SampleLoop_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            // An error occurred on the sample loop while we were waiting on the control loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        private void ControlLoop_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            // An error occurred on the control loop while we were waiting on the sample loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        private void SampleLoop_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            // An error occurred on the sample loop while we were waiting on the control loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        private void ControlLoop_UnexpectedHeaterOffDetected(object sender, UnexpectedHeaterOffEventArgs e)
        {
            // An error occurred on the control loop while we were waiting on the sample loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        private void ControlLoop_HeaterFullPowerDetected(object sender, HeaterFullPowerEventArgs e)
        {
            // An error occurred on the control loop while we were waiting on the sample loop.
            // Cancel any active task and cancel both control and sample loops.
            TurnOffBothLoopsAndAbortTask(e);
        }

        /// <summary>
        /// Both heaters are turned off before the task is aborted, so an error on either loop never
        /// leaves one heater running.
        /// </summary>
        private void TurnOffBothLoopsAndAbortTask(EventArgs args)
        {
            controlLoop.TurnOff();
            sampleLoop.TurnOff();
            AbortTaskAndRaise(args);
        }
        #endregion

        #region Private Fields

        private readonly Loop controlLoop;
        private readonly Loop sampleLoop;
        private bool disposed;
        #endregion
    }
}
