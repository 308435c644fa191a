/*
 * Ramps one loop's setpoint to a destination and reports when the instrument has reached it.
 * SetKey must be called first: it binds the controller to a loop and picks that loop's domain
 * controller, domain generator, settle detector, units and output channel. StartRamp validates the
 * target, chooses a starting point, and then either steps straight to the target or sends a ramp
 * built from rate domains. Temperature-monitor events feed in readings under a lock. Once the
 * instrument stops ramping with its setpoint at the target, the ramp is switched off and
 * SetpointRampDone fires. Temperatures are held in SI kelvin.
 */
using System;
using PrisaDex.Errors;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.DomainControllers;

namespace PrisaDex
{
    public class RampController : IRampController, IRequiresKey
    {
        /// <summary>
        /// Guards the values written by monitor events and read by the ramp logic. The whole
        /// measurement handler runs under this lock.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IRampCommand rampCommand;
        private readonly ISetpointCommand setpointCommand;
        private readonly TemperatureMonitor.IMonitor monitor;
        private readonly ITimestamp timestamp;
        private readonly IStepSetpointChanger stepSetpointChanger;
        private readonly ILogger logger;
        private readonly IRampRateDomainControllers rampRateDomainControllers;
        private readonly IAcceleratedRampDomainGenerators acceleratedRampDomainGenerators;
        private readonly ISettleDetectors settleDetectors;
        /// <summary>
        /// These per-loop fields stay null or default until SetKey runs.
        /// </summary>
        private string key;
        private IRampRateDomainController rampRateDomainController;
        private IAcceleratedRampDomainGenerator acceleratedRampDomainGenerator;
        private TemperatureUnits preferredUnits;
        private ISettleDetector settleDetector;
        private string outputChannel;
        private double currentTemperature;
        private double currentSetpoint;
        private double destinationSetpoint;
        /// <summary>
        /// The last sensor and heater status from the monitor. StartRamp checks both when it must
        /// start from the measured temperature.
        /// </summary>
        private TemperatureSensorStatus currentTemperatureStatus;
        private HeaterStatus currentHeaterStatus;
        /// <summary>
        /// True from the start of a ramp until StopRamp. While it is false, readings are stored but
        /// never end a ramp.
        /// </summary>
        private bool hasInitiatedRamping;
        /// <summary>
        /// Readings stamped earlier than this were taken before the new ramp and cannot signal its
        /// completion.
        /// </summary>
        private DateTime rampStartedTimestamp;
        private bool disposed;

        public RampController(ITemperatureControllerConfiguration temperatureControllerConfiguration, IRampCommand rampCommand, ISetpointCommand setpointCommand, 
            TemperatureMonitor.IMonitor monitor, ITimestamp timestamp, IRampRateDomainControllers rampRateDomainControllers, 
            IAcceleratedRampDomainGenerators acceleratedRampDomainGenerators, IStepSetpointChanger stepSetpointChanger,
            ISettleDetectors settleDetectors, ILogger logger)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.rampRateDomainControllers = rampRateDomainControllers;
            this.acceleratedRampDomainGenerators = acceleratedRampDomainGenerators;
            this.settleDetectors = settleDetectors;
            this.rampCommand = rampCommand;
            this.setpointCommand = setpointCommand;
            this.monitor = monitor;
            this.timestamp = timestamp;
            this.stepSetpointChanger = stepSetpointChanger;
            this.logger = logger;
            this.monitor.TemperatureMeasurementsUpdating += Monitor_TemperatureMeasurementsUpdating;
        }

        /// <summary>
        /// The point the ramp began from, in SI: either the last read setpoint or the last read
        /// temperature.
        /// </summary>
        public double StartingSetpoint { get; private set; }

        public double DestinationSetpoint
        {
            get
            {
                lock (lockObject)
                {
                    return destinationSetpoint;
                }
            }
            set
            {
                lock (lockObject)
                {
                    destinationSetpoint = value;
                }
            }
        }

        public TemperatureRampMode RampMode { get; private set; }

        private double CurrentTemperature
        {
            get
            {
                lock (lockObject)
                {
                    return currentTemperature;
                }
            }
            set
            {
                lock (lockObject)
                {
                    currentTemperature = value;
                }
            }
        }

        private double CurrentSetpoint
        {
            get
            {
                lock (lockObject)
                {
                    return currentSetpoint;
                }
            }
            set
            {
                lock (lockObject)
                {
                    currentSetpoint = value;
                }
            }
        }

        /// <summary>
        /// Each lookup indexes by the key, so an unknown key fails here. The loop's units and
        /// output channel are cached for the conversions and commands used later.
        /// </summary>
        public void SetKey(string newKey)
        {
            key = newKey;
            rampRateDomainController = rampRateDomainControllers[key];
            acceleratedRampDomainGenerator = acceleratedRampDomainGenerators[key];
            preferredUnits = temperatureControllerConfiguration.Loops[key].Input.PreferredUnits;
            outputChannel = temperatureControllerConfiguration.Loops[key].Output.Channel;
            settleDetector = settleDetectors[key];
        }

        public event EventHandler SetpointRampDone;

        public void StartRamp(double toSetpoint, TemperatureRampMode rampModeIn, double rampRateInDegreesPerMinute,
            bool isDataAcquisitionInProgress)
        {
            // Validation comes before any state change, so a rejected setpoint leaves RampMode and
            // any running ramp untouched.
            ThrowIfInvalidSetpoint(toSetpoint);

            RampMode = rampModeIn;
            DoStartRamp(toSetpoint, rampModeIn, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
        }

        public void StopRamp()
        {
            // With no ramp running this does nothing, so repeated calls send the off command only
            // once.
            if (hasInitiatedRamping)
            {
                rampCommand.SetRamp(outputChannel, OnOff.Off, 0);
                rampRateDomainController.Stop();
                hasInitiatedRamping = false;
            }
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

            // Only a disposing call removes the monitor subscription and marks the instance
            // disposed.
            if (disposing)
            {
                monitor.TemperatureMeasurementsUpdating -= Monitor_TemperatureMeasurementsUpdating;
                disposed = true;
            }
        }

        protected virtual void OnSetpointRampDone()
        {
            SetpointRampDone?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks value against the closed range between a and b, given in either order, widened at
        /// each end by toleranceRatio times the range width. Example: a = 0 and b = 100 give a
        /// delta of 1e-8, so 100.000000005 passes and 100.0001 fails. When a equals b, delta is 0
        /// and only that exact value passes.
        /// </summary>
        private static bool IsWithinRange(double value, double a, double b, double toleranceRatio = 1e-10)
        {
            var max = Math.Max(a, b);
            var min = Math.Min(a, b);
            var delta = Math.Abs(max - min) * toleranceRatio;
            return min - delta <= value && value <= max + delta;
        }

        private void DoStartRamp(double toSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            bool isDataAcquisitionInProgress)
        {
            // Set first because ShouldStepChangeToDestinationBeUsed compares it with the current
            // temperature.
            DestinationSetpoint = toSetpoint;

            // Starting from the last read setpoint needs no sensor or heater check. Starting from
            // the measured temperature needs both checks, and the setpoint is first stepped to
            // that temperature so the ramp runs from there.
            if (temperatureControllerConfiguration.StartRampFromCurrentSetpoint || ShouldStepChangeToDestinationBeUsed(isDataAcquisitionInProgress))
            {
                StartingSetpoint = CurrentSetpoint;
            }
            else
            {
                ThrowIfInvalidTemperature();
                ThrowIfInvalidHeaterStatus();

                StartingSetpoint = CurrentTemperature;
                stepSetpointChanger.ChangeSetpoint(key, StartingSetpoint, preferredUnits);
            }
            
            // Example: with DoNotRampWhenDescending set and no acquisition running, a destination
            // of 10 K while the sample reads 300 K moves the setpoint straight to 10 K, and no
            // ramp command is sent.
            if (ShouldStepChangeToDestinationBeUsed(isDataAcquisitionInProgress))
            {
                stepSetpointChanger.ChangeSetpoint(key,DestinationSetpoint, preferredUnits);
            }
            else
            {
                // The generator turns start, target, mode and nominal rate into a table of rate
                // domains. The controller is placed in the domain that contains the start, and
                // that domain's rate is sent with the destination setpoint before the domain
                // controller is started.
                rampRateDomainController.DomainTable = acceleratedRampDomainGenerator.Create(StartingSetpoint, toSetpoint,
                    rampMode, rampRateInDegreesPerMinute);
                rampRateDomainController.SetCurrentDomain(StartingSetpoint);

                var rampRateToStart = rampRateDomainController.DomainTable.CurrentDomain.DegreesPerMinute;
                RampToDestinationSetpoint(rampRateToStart);
                rampRateDomainController.Start();
            }
            
            // This runs on both paths after the setpoint commands, so the timestamp marks a moment
            // after the instrument was given the new target.
            settleDetector.SetRampMode(rampMode);
            rampStartedTimestamp = timestamp.SystemTimestamp;
            hasInitiatedRamping = true;
        }

        private bool ShouldStepChangeToDestinationBeUsed(bool isDataAcquisitionInProgress)
        {
            // All three must hold: the option is set, no data acquisition is running, and the
            // target is below the latest temperature.
            return temperatureControllerConfiguration.DoNotRampWhenDescending && !isDataAcquisitionInProgress &&
                DestinationSetpoint < CurrentTemperature;
        }

        private void ThrowIfInvalidSetpoint(double toSetpoint)
        {
            // toSetpoint arrives in kelvin while the loop limits are in preferred units, so the
            // target is converted before the comparison.
            double toSetpointInPreferredUnits = TemperatureUnits.Kelvin.ConvertTo(preferredUnits, toSetpoint);
            var maximumSetpointInPreferredUnits = temperatureControllerConfiguration.Loops[key].MaximumSetpointInPreferredUnits;
            var minimumSetpointInPreferredUnits = temperatureControllerConfiguration.Loops[key].MinimumSetpointInPreferredUnits;
            if (IsWithinRange(toSetpointInPreferredUnits, minimumSetpointInPreferredUnits, maximumSetpointInPreferredUnits))
            {
                return;
            }

            var message = "Cannot start ramp because the setpoint " +
                          $"({toSetpointInPreferredUnits:G}{preferredUnits.GetDescription()}) is " +
                          $"not between {minimumSetpointInPreferredUnits:G}{preferredUnits.GetDescription()} and " +
                          $"{maximumSetpointInPreferredUnits:G}{preferredUnits.GetDescription()})";
            logger.Error(message);
            throw new ArgumentOutOfRangeException(nameof(toSetpoint), message);
        }

        private void ThrowIfInvalidTemperature()
        {
            if (currentTemperatureStatus == TemperatureSensorStatus.Valid)
            {
                return;
            }

            var inputChannel = temperatureControllerConfiguration.Loops[key].Input.Channel;
            string sensorTemperatureStatus = currentTemperatureStatus.GetDescription();
            var message = $"Cannot start ramp because the current sensor status is '{sensorTemperatureStatus}' " +
                          $"for input '{inputChannel}'.";
            logger.Error(message);
            throw new SensorException(message, key, inputChannel, currentTemperatureStatus);
        }

        private void ThrowIfInvalidHeaterStatus()
        {
            if (currentHeaterStatus == HeaterStatus.Valid)
            {
                return;
            }

            string heaterStatus = currentHeaterStatus.GetDescription();
            var message = $"Cannot start ramp because the current heater status is '{heaterStatus}' " +
                          $"for output '{outputChannel}'.";
            logger.Error(message);
            throw new HeaterException(message, key, outputChannel, currentHeaterStatus);
        }

        private void RampToDestinationSetpoint(double degreesPerMinute)
        {
            rampCommand.SetRamp(outputChannel, OnOff.On, degreesPerMinute);
            // The ramp rate is set before the setpoint, and the setpoint is converted from kelvin
            // to the loop's units for the instrument.
            double destinationSetpointInTemperatureControllerPreferredUnits = TemperatureUnits.Kelvin.ConvertTo(preferredUnits, DestinationSetpoint);
            setpointCommand.SetSetpoint(outputChannel, destinationSetpointInTemperatureControllerPreferredUnits);
        }

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            // Holding the lock across the whole update keeps status, temperature and setpoint
            // consistent with each other. It also covers StopRamp and the SetpointRampDone
            // handlers raised from here.
            lock (lockObject)
            {
                MeasurementsUpdating(e.TemperatureControllerMeasurement);
            }
        }

        private void MeasurementsUpdating(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            var inputMeasurement = temperatureControllerMeasurement.LoopMeasurements[key].InputMeasurement;
            var outputMeasurement = temperatureControllerMeasurement.LoopMeasurements[key].OutputMeasurement;

            currentTemperatureStatus = inputMeasurement.Status;
            currentHeaterStatus = outputMeasurement.HeaterStatus;
            // Readings are stored even when no ramp is running, so StartRamp has current values to
            // start from.
            CurrentTemperature = preferredUnits.ConvertToSi(inputMeasurement.TemperatureInPreferredUnits);
            CurrentSetpoint = preferredUnits.ConvertToSi(outputMeasurement.SetpointInPreferredUnits);

            if (!hasInitiatedRamping)
            {
                return;
            }

            if (temperatureControllerMeasurement.Timestamp < rampStartedTimestamp)
            {
                return;
            }

            // Completion needs both the instrument's ramping flag off and the read setpoint equal
            // to the destination.
            if (IsRampDone(outputMeasurement.IsSetpointRamping))
            {
                StopRamp();
                OnSetpointRampDone();
            }
        }

        private bool IsRampDone(bool isSetpointRamping)
        {
            return !isSetpointRamping && CurrentSetpoint.AreEqual(DestinationSetpoint);
        }
    }
}
