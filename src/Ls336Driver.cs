using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PrisaDex.DomainControllers;
using PrisaDex.Errors;
using PrisaDex.PrisaDex336;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MonitorPane;
using PrisaDex.Services;
using PrisaDex.StateMachines;
using PrisaDex.TemperatureMonitor;
using MCSPlatformCommon;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Models;
using MCSPlatformCommon.Settings;
using Prism.Ioc;
using DataType = PrisaDex.MLInfrastructure.Types.DataType;
namespace PrisaDex
{
    [Scriptable]
    public class Ls336Driver : DriverBase, ILs336Driver, ITemperatureController
    {
        public const string TemperatureDataChannelName = "Temperature";
        public const string SensorDataChannelName = "Sensor";
        public const string HeaterPowerDataChannelName = "Heater %";
        public const string SetPointDataChannelName = "Setpoint temperature";
        public const string HeaterRangeDataChannelName = "Heater range";
        public const string IsRampingDataChannelName = "Ramping";
        public const string ControlStateDataChannelName = "Control state";
        /// <summary>
        /// Poll interval in milliseconds for every data channel this driver creates.
        /// </summary>
        private const int DefaultStatusPollInterval = 250;
        private readonly IContainerProvider parentContainer;
        private readonly IUserPreferences userPreferences;
        private readonly IDispatcherService dispatcher;
        private readonly IDataFeedEngine dataFeedEngine;
        private IUnknownStateDeterminer unknownStateDeterminer;
        private IInstrumentInitializer instrumentInitializer;
        private ICurveVerifier curveVerifier;
        private IMonitor monitor;
        private IStateControllers stateControllers;
        private ILoopController loopController;
        private ICommunicator communicator;
        private IRampCommand rampCommand;
        private IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator;
        private IStepSetpointChanger stepSetpointChanger;
        private IRampRateDomainControllers rampRateDomainControllers;
        private ICurveCommand curveCommand;
        private ITemperatureReader temperatureReader;
        private ISetpointReader setpointReader;
        private IHeaterOutputReader heaterOutputReader;
        private ISensorInfoExtractor sensorInfoExtractor;
        private ITurnOffHeaterUtility turnOffHeaterUtility;
        private ILs336ConfigurationDataService dataService;
        private ILogger logger;
        private CancellationTokenSource rampCancellationTokenSource;
        private KeyValuePair<string, Input> sampleInput;
        private double maximumSetpointInPreferredUnits;
        private double minimumSetpointInPreferredUnits;
        private double destinationSetpointInPreferredUnits;
        /// <summary>
        /// Sensor list reported while disconnected; replaced by the real list each time
        /// AvailableSensors is read while connected.
        /// </summary>
        private List<string> temperatureSensorsCache = new List<string> {"A", "B", "C", "D"};
        private bool hasAlreadyRaisedErrorDetected;
        private bool disposed;
#if WINDOWS
        private Ls336DriverMonitorViewModel monitorPaneViewModel;
        private Ls336DriverMonitor monitorPaneView;
#endif
        private bool connected;
        private Exception exception;
        public Ls336Driver(IUnknownStateDeterminer unknownStateDeterminer,
            IInstrumentInitializer instrumentInitializer,
            ICurveVerifier curveVerifier,
            IMonitor monitor,
            IStateControllers stateControllers,
            ILoopController loopController,
            ICommunicatorWithSimulator communicator,
            IRampCommand rampCommand,
            IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator,
            IStepSetpointChanger stepSetpointChanger,
            IRampRateDomainControllers rampRateDomainControllers,
            ICurveCommand curveCommand,
            ITemperatureReader temperatureReader,
            ISetpointReader setpointReader,
            IHeaterOutputReader heaterOutputReader,
            ISensorInfoExtractor sensorInfoExtractor,
            ITurnOffHeaterUtility turnOffHeaterUtility,
            ILs336ConfigurationDataService dataService,
            ILogger logger,
            IUserPreferences userPreferences,
            IDispatcherService dispatcher,
            IDataFeedEngine dataFeedEngine)
        {
            DriverName = "Ls336";
            Description = "PrisaDex 336 Temperature controller (pre-defined platforms)";
            Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();

            this.unknownStateDeterminer = unknownStateDeterminer;
            this.instrumentInitializer = instrumentInitializer;
            this.curveVerifier = curveVerifier;
            this.monitor = monitor;
            this.stateControllers = stateControllers;
            this.loopController = loopController;
            this.logger = logger;
            this.userPreferences = userPreferences;
            this.dispatcher = dispatcher;
            this.communicator = communicator;
            this.rampCommand = rampCommand;
            this.goToTemperatureTimeEstimator = goToTemperatureTimeEstimator;
            this.stepSetpointChanger = stepSetpointChanger;
            this.rampRateDomainControllers = rampRateDomainControllers;
            this.curveCommand = curveCommand;
            this.temperatureReader = temperatureReader;
            this.setpointReader = setpointReader;
            this.heaterOutputReader = heaterOutputReader;
            this.sensorInfoExtractor = sensorInfoExtractor;
            this.turnOffHeaterUtility = turnOffHeaterUtility;
            this.dataService = dataService;
            this.dataFeedEngine = dataFeedEngine;
            // Communicator here is the instance passed in, so logging its resource needs a
            // non-null communicator.
            logger.Info($"Temperature controller driver is created on {Communicator.ActualResource}.");
        }

        /// <summary>
        /// Container constructor: only the UI, feed and configuration services are resolved here. All other
        /// collaborators stay null until Initialize injects them, so members that use them need a
        /// connected driver.
        /// </summary>
        public Ls336Driver(IContainerProvider parentContainer)
        {
            this.parentContainer = parentContainer;
            DriverName = "Ls336";
            Description = "PrisaDex 336 Temperature controller (pre-defined platforms)";
            userPreferences = parentContainer.Resolve<IUserPreferences>();
            dispatcher = parentContainer.Resolve<IDispatcherService>();
            dataFeedEngine = parentContainer.Resolve<IDataFeedEngine>();
            dataService = parentContainer.Resolve<ILs336ConfigurationDataService>();
            Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();
        }
        
        public event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<TemperatureControllerMeasurementEventArgs> TemperatureMeasurementsUpdated;

        public event ErrorEventHandler ErrorDetectedWhileMonitoring;

        public event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        public event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        public event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        public event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        public override string DriverName { get; }

        public override string FriendlyName => "PrisaDex 336";

        /// <summary>
        /// Order matters on connect: Initialize must run before the property-changed notification,
        /// because listeners may read state that needs the injected dependencies; input names are
        /// cached before data channel names are updated, since the name formatter looks them up in
        /// InputNames.
        /// </summary>
        public override bool Connected
        {
            get => connected;
            set
            {
                // Re-setting the same value is a no-op, so connecting twice never re-initializes
                // and disconnecting twice never runs the disconnect callbacks twice.
                if (connected == value)
                {
                    return;
                }

                // The device name is copied from settings on every change, so a renamed device is
                // picked up on the next connect or disconnect.
                Name = Settings.Name;
                connected = value;
                if (value)
                {
                    // If Initialize throws, connected is already true and no change notification
                    // is raised. A later set to true returns early because the value is unchanged.
                    Initialize();
                }

                RaisePropertyChanged(nameof(Connected));
                if (value)
                {
                    OnConnectedComplete();
                    CacheInputNames();
                    UpdateDataChannelNames();
                }
                else
                {
                    // Disconnect callbacks run before Disconnect tears down the monitor and
                    // communicator, so the callbacks can still use them.
                    ExecuteDisconnectCallbacks();
                    Disconnect();
                }
            }
        }

        public Dictionary<string, string> InputNames { get; private set; }

        public ITemperatureControllerConfiguration TemperatureControllerConfiguration
        {
            get
            {
                ThrowIfDisposed();
                return (ITemperatureControllerConfiguration) Settings;
            }
        }

        public string InstrumentName => TemperatureControllerConfiguration.InstrumentName;

        /// <summary>
        ///     Return the  current sample temperature in preferred units
        /// </summary>
        [Scriptable]
        public Temperature Temperature => ReadTemperature(TemperatureControllerConfiguration.SampleLoop);

        /// <summary>
        ///     Return the rate (in K/min) that the temperature has changed from the previous reading.
        ///     An event is fired when a new temperature reading is available.
        /// </summary>
        public double TemperatureDriftInDegreesPerMinute =>
            ReadTemperatureDriftInDegreesPerMinute(TemperatureControllerConfiguration.SampleLoop);

        /// <summary>
        ///     Return the current setpoint in preferred units
        /// </summary>
        [Scriptable]
        public Temperature Setpoint => ReadSetpoint(TemperatureControllerConfiguration.SampleLoop);

        /// <summary>
        /// Get the maximum temperature setpoint.
        /// </summary>
        [Scriptable]
        public Temperature MaxTemperature
        {
            get
            {
                var sampleLoopConfig = SampleLoopConfig;
                return new Temperature(
                    sampleLoopConfig.MaximumSetpointInPreferredUnits,
                    sampleLoopConfig.Input.PreferredUnits);
            }
        }

        /// <summary>
        /// Get the set point temperature.
        /// If the temperature controller is at CONTROL state, it's the same as Temperature property.
        /// If the temperature controller is in a non-control state, it's the same destination setpoint 
        /// set by GoToTemperature (it will not change when the controller is in a non-control state).
        /// </summary>
        [Scriptable]
        public Temperature SetPointTemperature
        {
            // Returns the target stored by the last go-to or step call, not a value read from the
            // instrument; before any such call it is 0.
            get
            {
                ThrowIfNotConnected();

                var sampleLoopConfig = SampleLoopConfig;

                return new Temperature(
                    DestinationSetpointInPreferredUnits,
                    sampleLoopConfig.Input.PreferredUnits);
            }
        }

        /// <summary>
        ///     Return the current temperature ramp mode
        ///     Returns True if the temperature controller is ramping to a destination, false if the controller
        ///     has reached the destination setpoint (temperature have been settled).
        /// </summary>
        [Scriptable]
        public bool IsTemperatureRamping
        {
            get
            {
                ThrowOnceIfException();
                // Ramping means any state other than Settled, Unknown and Off, so states such as
                // Pause also count as ramping.
                return ControlState != TemperatureControlState.Settled &&
                       ControlState != TemperatureControlState.Unknown &&
                       ControlState != TemperatureControlState.Off;
            }
        }

        public string OptionCard => TemperatureControllerConfiguration.OptionCard;

        public bool ForceReset => TemperatureControllerConfiguration.ForceReset;

        public string Log4NetLoggerName => TemperatureControllerConfiguration.Log4NetLoggerName;

        public string Log4NetCommunicationLoggerName => TemperatureControllerConfiguration.Log4NetCommunicationLoggerName;

        public string Log4NetTemperatureLoggerName => TemperatureControllerConfiguration.Log4NetTemperatureLoggerName;

        public string SampleLoop => TemperatureControllerConfiguration.SampleLoop;

        public ControlType ControlType => TemperatureControllerConfiguration.ControlType;

        public string ControlLoop => TemperatureControllerConfiguration.ControlLoop;

        public Loops Loops => TemperatureControllerConfiguration.Loops;

        public Inputs Inputs => TemperatureControllerConfiguration.Inputs;

        [Scriptable]
        public IReadOnlyCollection<SensorInfo> AvailableSensors
        {
            get
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();
                // Reading this property refreshes the cache used by TemperatureSensors while
                // disconnected.
                temperatureSensorsCache = sensorInfoExtractor.SensorInfo.Select(si => si.Channel).ToList();
                return sensorInfoExtractor.SensorInfo;
            }
        }

        /// <summary>
        ///     Return the input used for temperature control in sample space
        /// </summary>
        public KeyValuePair<string, Input> SampleInput
        {
            get
            {
                ThrowIfDisposed();
                return sampleInput;
            }
            private set => sampleInput = value;
        }
        
        /// <summary>
        ///     Get the maximum temperature in preferred units 
        /// </summary>
        [Scriptable]
        public double MaximumSetpointInPreferredUnits
        {
            get
            {
                ThrowIfDisposed();
                return maximumSetpointInPreferredUnits;
            }
            private set => maximumSetpointInPreferredUnits = value;
        }

        /// <summary>
        ///     Read the ramp rate (in K/min) from the instrument. This is an asynchronous value, and does not represent any
        ///     intended values. This is useful for confirming the ramp that has been applied, checking for errors on the ramp
        ///     step, or sanity checking the value.
        /// </summary>
        [Scriptable]
        public double RampRateInKelvinPerMinute
        {
            get
            {
                // Reads the monitor's latest cached output reading for the control loop, which can
                // lag the instrument by a poll interval.
                var ls336Settings = (Ls336Settings) Settings;
                return monitor.GetLatestOutputMeasurement(ls336Settings.ControlLoop).RampRate;
            }
        }

        /// <summary>
        ///     Gets the minimum temperature in preferred units
        /// </summary>
        [Scriptable]
        public double MinimumSetpointInPreferredUnits
        {
            get
            {
                ThrowIfDisposed();
                return minimumSetpointInPreferredUnits;
            }
            private set => minimumSetpointInPreferredUnits = value;
        }

        public string ActualResource => Communicator.ActualResource;

        public bool IsNullDriver => false;

        /// <summary>
        ///     Gets a value indicating the state of the temperature controller
        /// </summary>
        [Scriptable]
        public TemperatureControlState ControlState
        {
            get
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();
                // Before any loop controller exists, the state is reported as Control. After
                // Disconnect, loopController is null but ThrowIfNotConnected runs first.
                return loopController?.ControlState ?? TemperatureControlState.Control;
            }
        }

        /// <summary>
        ///     Gets the list of supported temperature sensor names
        /// </summary>
        [Scriptable]
        public IReadOnlyCollection<string> TemperatureSensors
        {
            // While disconnected, the last known sensor list is returned, which is "A" to "D"
            // until a connected read replaces it.
            get
            {
                if (!Connected)
                {
                    return temperatureSensorsCache;
                }

                var sensors = AvailableSensors?
                    .Select(si => si.Channel)
                    .ToList();

                return sensors;
            }
        }

        /// <summary>
        ///     Gets the name of the default/main sensor or sample sensor
        /// </summary>
        [Scriptable]
        public string DefaultTemperatureSensor
        {
            get
            {
                ThrowOnceIfException();
                // The sensor flagged as default wins; otherwise the first sensor is used. With an
                // empty sensor list, First throws InvalidOperationException.
                return AvailableSensors?.FirstOrDefault(si => si.IsDefault)?.Channel ??
                       AvailableSensors?.First().Channel;
            }
        }

        /// <summary>
        ///     Gets the name of the supported temperature control
        /// </summary>
        [Scriptable]
        public IReadOnlyCollection<string> TemperatureControls
        {
            get
            {
                var ls336Settings = (Ls336Settings) Settings;
                return new List<string> {ls336Settings.SampleLoop};
            }
        }

        /// <summary>
        ///     Gets the name of the default/main temperature control
        /// </summary>
        [Scriptable]
        public string DefaultTemperatureControl => ((Ls336Settings) Settings).SampleLoop;

        public double DestinationSetpointInPreferredUnits
        {
            get
            {
                ThrowIfDisposed();
                return destinationSetpointInPreferredUnits;
            }
            private set => destinationSetpointInPreferredUnits = value;
        }

        /// <summary>
        /// The preferred units follow the loop whose input the sample temperature is read from: the
        /// sample loop for one- and two-loop control, and the control loop when a dedicated sample
        /// sensor is used.
        /// </summary>
        public TemperatureUnits PreferredUnits
        {
            get
            {
                ThrowIfDisposed();
                switch (ControlType)
                {
                    case ControlType.OneLoop:
                    case ControlType.TwoLoop:
                        return Loops[SampleLoop].Input.PreferredUnits;
                    case ControlType.OneLoopWithDedicatedSampleSensor:
                        return Loops[ControlLoop].Input.PreferredUnits;
                    default:
                        throw new InvalidEnumArgumentException(nameof(ControlType), (int) ControlType, typeof(ControlType));
                }
            }             
        }

        public ICommunicator Communicator
        {
            get
            {
                ThrowIfDisposed();
                return communicator;
            }
        }

        private Ls336Settings Ls336Settings => (Ls336Settings) Settings;

        private Loop SampleLoopConfig => TemperatureControllerConfiguration.Loops[TemperatureControllerConfiguration.SampleLoop];

        /// <summary>
        /// For example, input "A" and channel "Temperature" give "A Temperature", the key used for
        /// DataChannels.
        /// </summary>
        public static string FormatDataChannelName(string input, string channelName)
        {
            return input + " " + channelName;
        }

        /// <summary>
        /// Return the temperature in Sensor unit.  The return unit is one of these:
        /// V = Volts (Diode sensors)
        /// U = Ohms (RTD sensors)
        /// K = Kelvin (Curve data uses temperature and diode/RTD sensor data) 
        /// </summary>
        [Scriptable]
        public double GetTemperatureInSensorUnits(string sensorName)
        {
            ThrowIfNotConnected();
            this.ThrowIfSensorNameNotValid(sensorName);
            // The instrument replies with a decimal point whatever the machine's culture.
            return double.Parse(Query("SRDG? " + sensorName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Order of steps: the dependencies are built from the current settings; the communication
        /// logger is attached before Connect so the identification query is logged; the option card
        /// is checked before any reset; loops are started before the setpoint ranges and data
        /// channels are set up; and the monitor starts last, once the data channels exist to
        /// receive its updates.
        /// </summary>
        public override void Initialize()
        {
            var sett = (Ls336Settings) Settings;
            // The dependencies given to the container constructor are replaced here by a fresh set
            // built from the current settings, so a settings change takes effect on the next
            // connect.
            InjectDependencies(sett);
            InitializeCommunicationLogger(Settings.CurrentInterfaceSettings);
            Communicator.CommunicationLogger = CommunicationLogger;
            LastIdQueryResponse = Communicator.Connect(Settings.CurrentInterfaceSettings, sett.IdQuery, sett.InstrumentSignature);
            ThrowIfSpecifiedOptionCardNotFound();
            // When the determiner says to start in an unknown state, the instrument is neither
            // reset nor checked for curves, so whatever is running on the controller is left as it
            // is.
            if (!unknownStateDeterminer.ShouldStartInUnknownState)
            {
                ResetInstrumentAndThrowIfCurvesAreAbsent();
            }
            HookUpEvents();              
            foreach (var loop in Loops)
            {
                // Each loop is started with the state controller registered under the same key, so
                // every loop key must also exist in stateControllers.
                loop.Value.Start(stateControllers[loop.Key]);
            }
            SetSampleInputAndSetpointRanges();
            // DataChannels must exist before monitor.Start, because measurement updates write to
            // these channels.
            SetupDataFeedChannels();
            monitor.Start();
        }

        public override void AddToMonitorPane(IMonitorPaneTemplateService templateService)
        {
            // Configuration is applied before the template is created, so the pane reflects the
            // selected platform.
            ReadAndApplyTemperaturePlatformConfigurations();
            var templateKey = templateService.AddTemplate(this);
            var template = templateService.GetTemplate(templateKey);
#if WINDOWS
            monitorPaneViewModel = new Ls336DriverMonitorViewModel(this, template, dispatcher);
            monitorPaneView = new Ls336DriverMonitor(monitorPaneViewModel);
#endif
            var name = ((Ls336Settings) Settings).SelectedConfiguration;
            if (string.IsNullOrEmpty(name))
            {
                // An empty configuration name falls back to "LS336" in the header.
                name = "LS336";
            }
            template.Header = $"{name} (\"{Name}\")";
#if WINDOWS
            template.EmbeddedView = monitorPaneView;
#endif
            template.ConnectionSwitchEnabled = true;
        }

        /// <summary>
        /// For any configuration other than the built-in "PrisaDex 336", the saved settings file
        /// replaces Settings. Interfaces and the current interface are carried over, and the device
        /// name is restored, so the replacement keeps the same connection and name. A file that
        /// loads as null leaves the settings unchanged.
        /// </summary>
        public void ReadAndApplyTemperaturePlatformConfigurations()
        {
            var ls336Settings = (Ls336Settings)Settings;
            if (ls336Settings.SelectedConfiguration != Ls336Settings.DefaultSelectedConfiguration)
            {
                var settings = dataService.LoadConfigurationFile(ls336Settings.SelectedConfiguration);
                if (settings != null)
                {
                    settings.CopySupportedInterfacesFrom(Settings);
                    settings.CurrentInterface = Settings.CurrentInterface;
                    var deviceName = Settings.Name;
                    Settings = settings;
                    Settings.Name = deviceName;
                }
            }
        }

        public override void AddToUtilities(IUtilityTemplateService templateService)
        {
        }

        public override void CancelLongRunningProcesses()
        {
            // Cancels only the source currently in the field; a ramp running on a caller-supplied
            // token is not affected.
            rampCancellationTokenSource?.Cancel();
        }

        public override DeviceSettings GetDefaultSettings()
        {
            return new Ls336Settings();
        }

        public override InstrumentFinishOperation GetFinishOperation()
        {
            return new InstrumentFinishOperation(GetFinishOperationDescription(), DoFinishOperations)
            {
                IsEnabled = true,
                InstrumentName = Name
            };
        }

        #region Asynchronous API

        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            StartGoToTemperature(temperature);
        }

        [Scriptable]
        public void StartGoToTemperature(string controlName, Temperature temperature,
            double rampRateInDegreesPerMinute)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            StartGoToTemperature(temperature, rampRateInDegreesPerMinute);
        }

        /// <summary>
        ///     Return a temperature in preferred units on the specified sensor
        /// </summary>
        [Scriptable]
        public Temperature GetTemperature(string sensorName)
        {
            ThrowIfNotConnected();
            this.ThrowIfSensorNameNotValid(sensorName);
            ThrowOnceIfException();
            return ReadTemperature(sensorName);
        }

        /// <summary>
        /// Get the maximum temperature setpoint.
        /// </summary>
        /// <remarks> The parameter strings are ignored as they are not supported for Ls336. </remarks>
        [Scriptable]
        public Temperature GetMaxTemperature(string controlName)
        {
            ThrowIfNotConnected();
            return MaxTemperature;
        }

        /// <summary>
        /// Get the set point temperature.
        /// </summary>
        /// <remarks> The parameter strings are ignored as they are not supported for Ls336. </remarks>
        [Scriptable]
        public Temperature GetSetPointTemperature(string controlName)
        {
            ThrowIfNotConnected();
            return SetPointTemperature;
        }

        /// <summary>
        /// Returns True if the temperature controller is ramping to the set point; false otherwise.
        /// </summary>
        /// <remarks> The parameter strings are ignored as they are not supported for Ls336. </remarks>
        [Scriptable]
        public bool GetIsTemperatureRamping(string controlName)
        {
            ThrowIfNotConnected();
            return IsTemperatureRamping;
        }

        /// <summary>
        /// Get a value indicating the state of the temperature controller.
        /// </summary>
        /// <remarks> The parameter strings are ignored as they are not supported for Ls336. </remarks>
        [Scriptable]
        public TemperatureControlState GetControlState(string controlName)
        {
            ThrowIfNotConnected();
            return ControlState;
        }

        /// <summary>
        /// 	Goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <param name="controlName">
        /// The control name.
        /// </param>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <remarks> The parameter strings are ignored as they are not supported for Ls336. </remarks>
        [Scriptable]
        public void GoToTemperature(string controlName, Temperature temperature)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            GoToTemperature(temperature);
        }

        /// <summary>
        /// 	Goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        [Scriptable]
        public void GoToTemperature(Temperature temperature)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            // Only this overload checks the setpoint range. The other synchronous Temperature
            // overloads convert units and call the loop controller without checking.
            ThrowIfSetpointOutOfRange(temperature);

            try
            {
                // An existing source is reused, but it is disposed in finally. A concurrent
                // asynchronous ramp that owns the same source would see it disposed when this call
                // ends.
                if (rampCancellationTokenSource == null)
                {
                    rampCancellationTokenSource = new CancellationTokenSource();
                }

                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                // The fresh token source is what makes this call cancellable through
                // CancelLongRunningProcesses.
                GoToTemperature(tempInPreferredUnit, rampCancellationTokenSource.Token);
            }
            finally
            {
                DisposeCancellationTokenSource();
            }
        }

        /// <summary>
        /// 	Goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     The rate at which the instrument changes setpoint is specified by the parameter.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        /// Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        [Scriptable]
        public void GoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            try
            {
                if (rampCancellationTokenSource == null)
                {
                    rampCancellationTokenSource = new CancellationTokenSource();
                }

                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                GoToTemperature(tempInPreferredUnit, TemperatureRampMode.Uniform, rampRateInDegreesPerMinute,
                    rampCancellationTokenSource.Token);
            }
            finally
            {
                DisposeCancellationTokenSource();
            }
        }

        /// <summary>
        /// Go to temperature synchronously.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="GoToTemperatureResult"/>.
        /// </returns>
        public GoToTemperatureResult GoToTemperature(Temperature temperature, CancellationToken cancellationToken)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            try
            {
                if (rampCancellationTokenSource == null)
                {
                    rampCancellationTokenSource = new CancellationTokenSource();
                }

                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                // This overload uses the caller's token. The local source is created and disposed
                // only so the field state is the same as for the other overloads.
                return GoToTemperature(tempInPreferredUnit, cancellationToken);
            }
            finally
            {
                DisposeCancellationTokenSource();
            }
        }

        /// <summary>
        /// Go to temperature synchronously.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        /// Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="GoToTemperatureResult"/>.
        /// </returns>
        public GoToTemperatureResult GoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            try
            {
                if (rampCancellationTokenSource == null)
                {
                    rampCancellationTokenSource = new CancellationTokenSource();
                }

                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                return GoToTemperature(tempInPreferredUnit, TemperatureRampMode.Uniform,
                    rampRateInDegreesPerMinute, cancellationToken);
            }
            finally
            {
                DisposeCancellationTokenSource();
            }
        }

        /// <summary>
        /// Asynchronously goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task StartGoToTemperatureAsync(Temperature temperature)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            // Starting a new asynchronous ramp cancels any ramp still running. The previous call
            // sees the cancellation as OperationCanceledException, which is swallowed below, so a
            // superseded ramp ends quietly instead of faulting.
            rampCancellationTokenSource?.Cancel();
            var newCts = new CancellationTokenSource();
            rampCancellationTokenSource = newCts;
            try
            {
                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                await GoToTemperatureAsync(tempInPreferredUnit, rampCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The failure is stored so that the next guarded call (any method that calls
                // ThrowOnceIfException) reports it, because fire-and-forget callers of
                // StartGoToTemperature never observe this task's exception.
                exception = ex;
                throw;
            }
            finally
            {
                // The task was not cancelled due to a subsequent new task, so it is safe to dispose the CancellationTokenSource.
                if (rampCancellationTokenSource == newCts)
                {
                    DisposeCancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Asynchronously goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        /// Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task StartGoToTemperatureAsync(Temperature temperature, double rampRateInDegreesPerMinute)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            // Same supersede rule as the default-rate overload: any running ramp is cancelled and
            // its cancellation is swallowed by that earlier call.
            rampCancellationTokenSource?.Cancel();
            var newCts = new CancellationTokenSource();
            rampCancellationTokenSource = newCts;
            try
            {
                var tempInPreferredUnit = temperature.Units.ConvertTo(PreferredUnits, temperature.Value.Value);
                await GoToTemperatureAsync(tempInPreferredUnit, TemperatureRampMode.Uniform,
                    rampRateInDegreesPerMinute, rampCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                exception = ex;
                throw;
            }
            finally
            {
                // The task was not cancelled due to a subsequent new task, so it is safe to dispose the CancellationTokenSource.
                if (rampCancellationTokenSource == newCts)
                {
                    DisposeCancellationTokenSource();
                }
            }
        }
        #endregion

        #region Non-blocking API

        /// <summary>
        /// 	Reliably starts the process of changing the temperature to the target, using the instrument's default ramp rate.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            // Range is checked before the task starts, so an out-of-range setpoint throws to the
            // caller rather than being lost inside the unobserved task.
            ThrowIfSetpointOutOfRange(temperature);
            // Fire-and-forget: the task is not awaited, so a fault is only logged here. The same
            // failure is also stored by StartGoToTemperatureAsync and raised by the next guarded
            // call.
            StartGoToTemperatureAsync(temperature).ContinueWith(t =>
            {
                // Does not Throw any exception at this point. Log the event.
                logger.Info($"StartGoToTemperature failed with error {t.Exception}");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Start GoToTemperature and does not wait until the instrument reaches the temperature.
        /// 	Reliably starts the process of changing the temperature to the target. This call uses the specified ramp rate.
        /// </summary>
        /// <param name="temperature">
        /// The temperature.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        /// Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        [Scriptable]
        public void StartGoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute)
        {
            ThrowIfNotConnected();
            ThrowOnceIfException();
            // Setpoint and ramp rate are validated synchronously for the same reason, since errors
            // inside the background task only reach the log.
            ThrowIfSetpointOutOfRange(temperature);
            ThrowIfRampRateOutOfRange(rampRateInDegreesPerMinute);
            // Fire-and-forget like the default-rate overload; faults are logged, and the stored
            // exception is raised by the next guarded call.
            StartGoToTemperatureAsync(temperature, rampRateInDegreesPerMinute).ContinueWith(t =>
            {
                // Does not Throw any exception at this point. Log the event.
                logger.Info($"StartGoToTemperature failed with error {t.Exception}");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        /// <summary>
        ///     Reliably goes to a target temperature, waiting until the instrument changes temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <remarks>
        ///     If <paramref name="cancellationToken" /> is already cancelled, this method still changes setpoint, but return
        ///     immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        public GoToTemperatureResult GoToTemperature(double temperatureInPreferredUnits,
            CancellationToken cancellationToken)
        {
            ThrowOnceIfException();
            // A rate of 0 is passed in Fast mode; it has no effect on the ramp.
            return GoToTemperature(temperatureInPreferredUnits, TemperatureRampMode.Fast, 0, cancellationToken);
        }

        /// <summary>
        ///     Reliably goes to a target temperature, waiting until the instrument reaches the temperature before returning.
        ///     The rate at which the instrument changes setpoint is specified by the parameter.
        /// </summary>
        /// <param name="temperatureInPreferredUnits">
        ///     Required. This value specifies the target setpoint in preferred units. See <see cref="PreferredUnits" /> .
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        ///     This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        ///     If <paramref name="cancellationToken" /> is already cancelled, this method still changes setpoint, but return
        ///     immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        public GoToTemperatureResult GoToTemperature(double temperatureInPreferredUnits,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowOnceIfException();
            // The setpoint ramps at the given rate, so a rate outside 0 to 100 is rejected.
            ThrowIfRampRateOutOfRange(rampRateInDegreesPerMinute);
            return GoToTemperature(temperatureInPreferredUnits, TemperatureRampMode.Uniform, rampRateInDegreesPerMinute,
                cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="temperatureInPreferredUnits">
        /// Required. This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="rampMode">
        /// Required. This value specifies the mode (Fast or Uniform) the instrument uses to change setpoint.
        /// When <paramref name="rampMode"/> is <see cref="TemperatureRampMode.Fast"/>,
        /// <paramref name="rampRateInDegreesPerMinute"/> has no effect (can set to zero), but the value is
        /// still stored on the instrument for future use in Uniform mode without the need to change the value.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        /// If <paramref name="cancellationToken"/> is already cancelled, this method still changes setpoint, but return
        /// immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        [Scriptable]
        public GoToTemperatureResult GoToTemperature(double temperatureInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            // The ramp rate is only checked in Uniform mode, since Fast mode ignores it on the
            // instrument. Any value, even a negative one, passes through in Fast mode.
            if (rampMode == TemperatureRampMode.Uniform)
            {
                ThrowIfRampRateOutOfRange(rampRateInDegreesPerMinute);
            }

            // The destination is recorded before the loop controller is called, so
            // SetPointTemperature reports the new target at once, even if the call later throws or
            // is cancelled.
            DestinationSetpointInPreferredUnits = temperatureInPreferredUnits;
            return loopController.GoToTemperature(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute,
                cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="temperatureInPreferredUnits">
        /// This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="rampMode">
        /// This value specifies the mode (Fast or Uniform) the instrument uses to change setpoint.
        /// When <paramref name="rampMode"/> is <see cref="TemperatureRampMode.Fast"/>,
        /// i.e., <paramref name="rampRateInDegreesPerMinute"/> has no effect (can be set to 0), but the value is
        /// still passed to the instrument to set as the default value for future use in
        /// <see cref="TemperatureRampMode.Uniform"/> mode without the need to set the value again.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <param name="isDataAcquisitionInProgress">
        /// Will turn off the ramp command when turning off the heater, if the instrument is in the middle of an acquisition
        /// or if the mode was set to Fast.
        /// </param>
        /// <remarks>
        /// This method will never turn off the heater.
        /// If <paramref name="cancellationToken"/> is already cancelled, this method still changes setpoint, but return
        /// immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        [Scriptable]
        public GoToTemperatureResult GoToTemperature(double temperatureInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken, bool isDataAcquisitionInProgress)
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            // This overload does not check the ramp rate in any mode; the value is passed straight
            // to the loop controller.
            DestinationSetpointInPreferredUnits = temperatureInPreferredUnits;
            return loopController.GoToTemperature(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute,
                cancellationToken, isDataAcquisitionInProgress);
        }

        /// <summary>
        /// </summary>
        /// <param name="setpointInPreferredUnits">
        /// This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        public GoToTemperatureResult GoToSetpoint(double setpointInPreferredUnits, CancellationToken cancellationToken)
        {
            ThrowOnceIfException();
            return GoToSetpoint(setpointInPreferredUnits, TemperatureRampMode.Fast, 0, cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="setpointInPreferredUnits">
        /// This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="rampMode">
        /// This value specifies the mode (Fast or Uniform) the instrument uses to change setpoint.
        /// When <paramref name="rampMode"/> is <see cref="TemperatureRampMode.Fast"/>,
        /// i.e., <paramref name="rampRateInDegreesPerMinute"/> has no effect (can be set to 0), but the value is
        /// still passed to the instrument to set as the default value for future use in
        /// <see cref="TemperatureRampMode.Uniform"/> mode without the need to set the value again.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        /// If <paramref name="cancellationToken"/> is already cancelled, this method still changes setpoint, but return
        /// immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        [Scriptable]
        public GoToTemperatureResult GoToSetpoint(double setpointInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            // The destination is stored before the call, as in GoToTemperature, and no ramp-rate
            // check is made here.
            DestinationSetpointInPreferredUnits = setpointInPreferredUnits;
            return loopController.GoToSetpoint(setpointInPreferredUnits, rampMode, rampRateInDegreesPerMinute,
                cancellationToken);
        }

        /// <summary>
        ///     Asynchronously goes to a target temperature, waiting until the instrument changes temperature before returning.
        ///     This call uses the instrument's default ramp rate to change the setpoint.
        /// </summary>
        /// <param name="temperatureInPreferredUnits">
        ///     Required. This value specifies the target setpoint in preferred units. See <see cref="PreferredUnits" /> .
        /// </param>
        /// <param name="cancellationToken">
        ///     This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        ///     If <paramref name="cancellationToken" /> is already cancelled, this method still changes setpoint, but return
        ///     immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        public Task<GoToTemperatureResult> GoToTemperatureAsync(double temperatureInPreferredUnits,
            CancellationToken cancellationToken)
        {
            ThrowOnceIfException();
            return GoToTemperatureAsync(temperatureInPreferredUnits, TemperatureRampMode.Fast, 0, cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="temperatureInPreferredUnits">
        /// Required. This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="rampMode">
        /// Required. This value specifies the mode (Fast or Uniform) the instrument uses to change setpoint.
        /// When <paramref name="rampMode"/> is <see cref="TemperatureRampMode.Fast"/>,
        /// <paramref name="rampRateInDegreesPerMinute"/> has no effect (can be set to zero), but the value is
        /// still stored on the instrument for future use in Uniform mode without the need to change the value.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     Required. This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        /// If <paramref name="cancellationToken"/> is already cancelled, this method still changes setpoint, but return
        /// immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        [Scriptable]
        public Task<GoToTemperatureResult> GoToTemperatureAsync(double temperatureInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            if (rampMode == TemperatureRampMode.Uniform)
            {
                ThrowIfRampRateOutOfRange(rampRateInDegreesPerMinute);
            }

            // The destination is stored before the task starts, so it reflects the new target
            // while the ramp is still running.
            DestinationSetpointInPreferredUnits = temperatureInPreferredUnits;
            return loopController.GoToTemperatureAsync(temperatureInPreferredUnits, rampMode, rampRateInDegreesPerMinute,
                cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="setpointInPreferredUnits">
        /// This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        public Task<GoToTemperatureResult> GoToSetpointAsync(double setpointInPreferredUnits, CancellationToken cancellationToken)
        {
            ThrowOnceIfException();
            return GoToSetpointAsync(setpointInPreferredUnits, TemperatureRampMode.Fast, 0, cancellationToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="setpointInPreferredUnits">
        /// This value specifies the target setpoint in preferred units.
        /// See <see cref="PreferredUnits"/>.
        /// </param>
        /// <param name="rampMode">
        /// This value specifies the mode (Fast or Uniform) the instrument uses to change setpoint.
        /// When <paramref name="rampMode"/> is <see cref="TemperatureRampMode.Fast"/>,
        /// i.e., <paramref name="rampRateInDegreesPerMinute"/> has no effect (can be set to 0), but the value is
        /// still passed to the instrument to set as the default value for future use in
        /// <see cref="TemperatureRampMode.Uniform"/> mode without the need to set the value again.
        /// </param>
        /// <param name="rampRateInDegreesPerMinute">
        ///     This value specifies the rate in Kelvin per minute at which the setpoint is changed.
        /// </param>
        /// <param name="cancellationToken">
        /// This cancellation token is used to cancel ramping and return immediately
        /// </param>
        /// <remarks>
        /// If <paramref name="cancellationToken"/> is already cancelled, this method still changes setpoint, but return
        /// immediately without waiting for the temperature to be stabilized.
        /// </remarks>
        [Scriptable]
        public Task<GoToTemperatureResult> GoToSetpointAsync(double setpointInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            DestinationSetpointInPreferredUnits = setpointInPreferredUnits;
            return loopController.GoToSetpointAsync(setpointInPreferredUnits, rampMode, rampRateInDegreesPerMinute,
                cancellationToken);
        }

        public void StepChangeSetpoint(string key, double setpointInPreferredUnits)
        {
            ThrowIfDisposed();
            // The destination is recorded even when key is not the sample loop, so
            // SetPointTemperature then reports this loop's setpoint.
            DestinationSetpointInPreferredUnits = setpointInPreferredUnits;
            var tempUnits = TemperatureControllerConfiguration.Loops[key].Input.PreferredUnits;
            // The step changer takes SI units plus the loop's units, so the setpoint is converted
            // with that loop's preferred units, not the driver-wide PreferredUnits.
            var setpointInSiUnits = tempUnits.ConvertToSi(setpointInPreferredUnits);
            stepSetpointChanger.ChangeSetpoint(key, setpointInSiUnits, tempUnits);
        }

        /// <summary>
        ///     Asynchronously waits until the temperature falls between the specified temperatures
        /// </summary>
        /// <param name="minTemperatureInPreferredUnits">
        ///     The minimum temperature.
        /// </param>
        /// <param name="maxTemperatureInPreferredUnits">
        ///     The maximum temperature.
        /// </param>
        /// <param name="progress">
        ///     A method to execute every time a new temperature is read.
        ///     The <see cref="System.Double" /> contains the latest temperature in preferred units.
        /// </param>
        /// <param name="cancellationToken">
        ///     The cancellation token.
        /// </param>
        /// <returns>
        ///     The <see cref="Task" /> .
        /// </returns>
        public async Task<double> WaitUntilTemperatureFallsWithinRangeAsync(double minTemperatureInPreferredUnits,
            double maxTemperatureInPreferredUnits, IProgress<ProgressEventArgs> progress,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var taskService =
                new WaitForTemperatureTaskService(monitor, TemperatureControllerConfiguration);
            return await taskService.WaitUntilTemperatureFallsWithinRangeAsync(minTemperatureInPreferredUnits,
                maxTemperatureInPreferredUnits, progress, cancellationToken);
        }

        public async Task<double> WaitUntilTemperatureFallsBelowAsync(double temperatureInPreferredUnits,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var taskService =
                new WaitForTemperatureTaskService(monitor, TemperatureControllerConfiguration);
            // The lower bound is 0 K converted into preferred units, for example -273.15 when the
            // preferred units are Celsius, so "falls below" is a range check starting at absolute
            // zero.
            var minTemp = TemperatureUnits.K.ConvertTo(PreferredUnits, 0);
            return await taskService.WaitUntilTemperatureFallsWithinRangeAsync(minTemp,
                temperatureInPreferredUnits, null, cancellationToken);
        }

        public async Task<double> WaitUntilTemperatureRisesAboveAsync(double temperatureInPreferredUnits,
            CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var taskService =
                new WaitForTemperatureTaskService(monitor, TemperatureControllerConfiguration);
            // The upper bound is the maximum setpoint plus 10 preferred units, for example 335
            // when the maximum is 325, giving some margin for overshoot above the highest
            // setpoint.
            var maxTemp = maximumSetpointInPreferredUnits + 10;
            return await taskService.WaitUntilTemperatureFallsWithinRangeAsync(temperatureInPreferredUnits,
                maxTemp, null, cancellationToken);
        }

        /// <summary>
        ///     Turns off the primary heater output channel.  The heater output channel is determined by the LS336 settings.
        /// </summary>
        [Scriptable]
        public void TurnOffHeater()
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            ThrowOnceIfException();
            turnOffHeaterUtility.TurnOffHeater(null);
        }

        [Scriptable]
        public void TurnOffHeater(string accessKeyOrOutputChannel)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            ThrowOnceIfException();
            turnOffHeaterUtility.TurnOffHeater(accessKeyOrOutputChannel);
        }

        [Scriptable]
        public void TurnOffAllHeaters()
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            ThrowOnceIfException();
            turnOffHeaterUtility.TurnOffAllHeaters();
        }

        /// <summary>
        /// Ends control: the loop controller is stopped, the instrument's ramp is turned back on
        /// with the last ramp rates, the monitor is stopped, and the communicator is disposed. The
        /// connected flag and event hookups are left as they are.
        /// </summary>
        public void Stop()
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            loopController.Stop();
            rampCommand.TurnOnRampWithLastRampRates();
            monitor.Stop();
            ((IDisposable) Communicator).Dispose();
        }

        public void Pause()
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            loopController.Pause();
        }

        public void Resume()
        {
            ThrowIfDisposed();
            ThrowOnceIfException();
            loopController.Resume();
        }

        public InputMeasurement GetLatestInputMeasurement(string key)
        {
            ThrowIfDisposed();
            return monitor.GetLatestInputMeasurement(key);
        }

        public OutputMeasurement GetLatestOutputMeasurement(string key)
        {
            ThrowIfDisposed();
            return monitor.GetLatestOutputMeasurement(key);
        }

        public double EstimateTimeToGoToTemperature(double fromSetpointInPreferredUnits,
            double toSetpointInPreferredUnits, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute)
        {
            ThrowIfDisposed();
            // The estimator works in SI units; both ends are converted from preferred units, while
            // the rate is passed unchanged.
            var fromSetpointInSiUnits = PreferredUnits.ConvertToSi(fromSetpointInPreferredUnits);
            var toSetpointInSiUnits = PreferredUnits.ConvertToSi(toSetpointInPreferredUnits);
            return goToTemperatureTimeEstimator.EstimateTimeToGoToTemperature(fromSetpointInSiUnits,
                toSetpointInSiUnits, rampMode, rampRateInDegreesPerMinute);
        }

        public RampRateDomain GetAscendingRampRateDomain(string key, double setpointInPreferredUnits)
        {
            ThrowIfDisposed();
            return rampRateDomainControllers[key].GetAscendingRampDomain(setpointInPreferredUnits);
        }

        public RampRateDomain GetDescendingRampRateDomain(string key, double setpointInPreferredUnits)
        {
            ThrowIfDisposed();
            return rampRateDomainControllers[key].GetDescendingRampDomain(setpointInPreferredUnits);
        }

        /// <summary>
        ///     ML channel read sample temperature.
        ///     Get the temperature of the sample that this LS336 driver was initialized with.
        /// </summary>
        /// <returns>Sample temperature converted to preferred unit</returns>
        [Scriptable]
        public Temperature ReadTemperature(string accessKeyOrInputChannel)
        {
            ThrowIfNotConnected();
            return temperatureReader.ReadTemperature(accessKeyOrInputChannel);
        }

        /// <summary>
        /// Returns the sample temperature drift in degrees(kelvin or centigrade) per minute.
        /// </summary>
        [Scriptable]
        public double ReadTemperatureDriftInDegreesPerMinute(string accessKey)
        {
            return temperatureReader.ReadTemperatureDriftInDegreesPerMinute(accessKey);
        }

        [Scriptable]
        public Temperature ReadSetpoint(string accessKeyOrOutputChannel)
        {
            return setpointReader.ReadSetpoint(accessKeyOrOutputChannel);
        }
 
        [Scriptable]
        public HeaterOutput ReadHeaterOutput(string accessKeyOrOutputChannel)
        {
            return heaterOutputReader.ReadHeaterOutput(accessKeyOrOutputChannel);
        }

        public void ChangeCurve(string inputChannel, int curveNumber)
        {
            curveCommand.SetCurve(inputChannel, curveNumber);
        }

        /// <summary>
        /// Teardown runs only once: the monitor being null marks an already disconnected driver.
        /// Events are unhooked before monitor and loopController are disposed, because UnhookEvents
        /// dereferences both.
        /// </summary>
        public override void Disconnect()
        {
            if (monitor == null) 
                return;
            UnhookEvents();
            monitor.Dispose();
            monitor = null;
            // The logger is detached before the communicator is disposed, so closing the session
            // is not written to the communication log.
            communicator.CommunicationLogger = null;
            stateControllers.Dispose();
            stateControllers = null;
            loopController.Dispose();
            loopController = null;
            ((IDisposable) communicator).Dispose();
            // Collaborators are set to null, so any call that reaches them before the next
            // Initialize fails with a NullReferenceException instead of using a disposed object.
            communicator = null;
        }

        #region Communicator Sub Classing

        /// <summary>
        ///     Sends the specified command to the instrument.
        /// </summary>
        /// <param name="command">
        ///     The command to send.
        /// </param>
        [Scriptable]
        public void Write(string command)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            communicator.Write(command);
        }

        /// <summary>
        ///     Reads data from the instrument.
        /// </summary>
        /// <returns>
        ///     The data.
        /// </returns>
        [Scriptable]
        public string Read()
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            return communicator.Read();
        }

        /// <summary>
        ///     Queries the instrument for a response string.
        /// </summary>
        /// <returns>
        ///     The query response.
        /// </returns>
        [Scriptable]
        public string Query(string query)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            return communicator.Query(query);
        }

        /// <summary>
        ///     Queries the instrument for a response string with custom timeout.
        /// </summary>
        /// <param name="query">
        ///     The query.
        /// </param>
        /// <param name="timeoutInMilliseconds">
        ///     Timeout in milliseconds.
        /// </param>
        /// <returns>
        ///     The query response.
        /// </returns>
        [Scriptable]
        public string Query(string query, int timeoutInMilliseconds)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            return communicator.Query(query, timeoutInMilliseconds);
        }

        #endregion

        [Scriptable]
        public string GetTemperatureSensorFriendlyName(string inputChannel)
        {
            this.ThrowIfSensorNameNotValid(inputChannel);
            ThrowIfNotConnected();
            // Unknown channels give an empty string rather than throwing. InputNames is only
            // filled once the driver has connected.
            if (!InputNames.TryGetValue(inputChannel, out var friendlyName))
            {
                return string.Empty;
            }

            return friendlyName;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does any work. The disposed flag is set only there, so every
        /// guarded member throws ObjectDisposedException afterwards. The monitor and communicator
        /// are not released here; that happens in Disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unhooking needs loopController and monitor. After Disconnect both are null and
                // the events are already unhooked.
                if (monitor != null)
                {
                    UnhookEvents();
                }
                logger.Info("Temperature controller driver is disposed.");
                disposed = true;
            }
        }

        protected virtual void OnTemperatureSettled(TemperatureSettledEventArgs e)
        {
            TemperatureSettled?.Invoke(this, e);
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        protected virtual void OnErrorDetectedWhileMonitoring(ErrorEventArgs e)
        {
            ErrorDetectedWhileMonitoring?.Invoke(this, e);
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
        /// The data channels are updated after the event subscribers have run, on the monitor's
        /// thread.
        /// </summary>
        protected virtual void OnTemperatureMeasurementsUpdated(TemperatureControllerMeasurementEventArgs e)
        {
            TemperatureMeasurementsUpdated?.Invoke(this, e);
            UpdateTemperatureMeasurementDataChannels();
        }

        /// <summary>
        /// Maps channel letter to the configured loop or input key, used for friendly names and
        /// data channel full names. Loops are added first; a channel used by both a loop and a
        /// standalone input makes Add throw on the duplicate key.
        /// </summary>
        private void CacheInputNames()
        {
            ThrowIfNotConnected();
            InputNames = new Dictionary<string, string>();
            if (Loops != null)
            {
                foreach (var v in Loops)
                {
                    InputNames.Add(v.Value.Input.Channel, v.Key);
                }
            }

            if (Inputs == null)
                return;
            foreach (var v in Inputs)
            {
                InputNames.Add(v.Value.Channel, v.Key);
            }
        }

        /// <summary>
        /// Rewrites FullName of each data channel to include the device name, and the key in
        /// brackets when one exists. For example, with name "TC" and input "A" keyed "Sample", the
        /// temperature channel becomes "TC:A [Sample] Temperature".
        /// </summary>
        private void UpdateDataChannelNames()
        {
            ThrowIfNotConnected();

            // The loop and input channel sets must match those created in SetupDataFeedChannels,
            // because the indexer throws on a missing key.
            void UpdateLoopDataChannelNames(string input)
            {
                DataChannels[FormatDataChannelName(input, TemperatureDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, TemperatureDataChannelName);

                DataChannels[FormatDataChannelName(input, SensorDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, SensorDataChannelName);

                DataChannels[FormatDataChannelName(input, HeaterPowerDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, HeaterPowerDataChannelName);

                DataChannels[FormatDataChannelName(input, SetPointDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, SetPointDataChannelName);

                DataChannels[FormatDataChannelName(input, HeaterRangeDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, HeaterRangeDataChannelName);
            }

            void UpdateInputDataChannelNames(string input)
            {
                DataChannels[FormatDataChannelName(input, TemperatureDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, TemperatureDataChannelName);

                DataChannels[FormatDataChannelName(input, SensorDataChannelName)].FullName =
                    FormatDataChannelNameIncludingInputName(input, SensorDataChannelName);
            }

            string FormatDataChannelNameIncludingInputName(string input, string channelName)
            {
                // InputNames must have been filled by CacheInputNames first; an unknown input
                // throws KeyNotFoundException.
                var thisInputName = InputNames[input];
                if (!string.IsNullOrEmpty(thisInputName))
                {
                    return $"{Name}:{input} [{thisInputName}] {channelName}";
                }

                // An empty key falls back to the form without brackets, for example "TC:A
                // Temperature".
                return $"{Name}:{input} {channelName}";
            }

            if (Loops != null)
            {
                foreach (var v in Loops)
                {
                    UpdateLoopDataChannelNames(v.Value.Input.Channel);
                }
            }

            if (Inputs == null)
                return;
            foreach (var v in Inputs)
            {
                UpdateInputDataChannelNames(v.Value.Channel);
            }
        }

        /// <summary>
        /// Runs on every measurement event, once per loop and input. Each row also sends an SRDG?
        /// query to the instrument for the sensor reading, so the number of instrument reads per
        /// update grows with the number of configured channels.
        /// </summary>
        private void UpdateTemperatureMeasurementDataChannels()
        {
            void CheckChannelExistsAndUpdate(string channelName, object newValue)
            {
                // Channels are looked up by key and skipped when absent, so a missing channel
                // never stops the remaining updates.
                if (DataChannels.ContainsKey(channelName))
                {
                    DataChannels[channelName].UpdateCurrentValue(newValue);
                }
            }

            foreach (var v in Loops)
            {
                var input = v.Value.Input;
                var inputChannel = input.Channel;
                var inputMeasurement = monitor.GetLatestInputMeasurement(v.Key);
                var output = v.Value.Output;
                // The output channel names here must match the "Output " prefix and suffixes used
                // when the channels were created in AddOutputDataChannels.
                var outputChannel = "Output " + output.Channel;
                var outputMeasurement = monitor.GetLatestOutputMeasurement(v.Key);
                // Before the monitor has a first reading for a loop, its measurements are null and
                // that loop is skipped this round.
                if (inputMeasurement == null || outputMeasurement == null)
                    continue;
                var temperature = inputMeasurement.TemperatureInPreferredUnits;
                // The sensor-unit reading is queried from the instrument on each update rather
                // than taken from the cached measurement.
                var sampleTemperatureInputUnits = GetTemperatureInSensorUnits(input.Channel);
                var setpoint = outputMeasurement.SetpointInPreferredUnits;
                var heaterPower = outputMeasurement.OutputPercent;
                var heaterRange = outputMeasurement.HeaterRange;
                CheckChannelExistsAndUpdate(
                    inputChannel + " " + TemperatureDataChannelName,
                    new Temperature(temperature, inputMeasurement.PreferredUnits));
                CheckChannelExistsAndUpdate(inputChannel + " " + SensorDataChannelName, sampleTemperatureInputUnits);
                CheckChannelExistsAndUpdate(inputChannel + " " + SetPointDataChannelName,
                    new Temperature(setpoint, outputMeasurement.PreferredUnits));
                CheckChannelExistsAndUpdate(inputChannel + " " + HeaterPowerDataChannelName, heaterPower);
                CheckChannelExistsAndUpdate(inputChannel + " " + HeaterRangeDataChannelName, heaterRange);
                
                var isRamping = outputMeasurement.IsSetpointRamping;
                var controlState = v.Value.ControlState.GetDescription();
                CheckChannelExistsAndUpdate(outputChannel + " " + IsRampingDataChannelName, isRamping);
                CheckChannelExistsAndUpdate(outputChannel + " " + ControlStateDataChannelName, controlState);
            }

            // Unlike Loops, Inputs is not checked for null here, so configurations without
            // standalone inputs must supply an empty collection.
            foreach (var input in Inputs)
            {
                var inputChannel = input.Value.Channel;
                var inputMeasurement = monitor.GetLatestInputMeasurement(input.Key);
                if (inputMeasurement == null)
                    continue;
                var temperature = inputMeasurement.TemperatureInPreferredUnits;
                var sampleTemperatureInputUnits = GetTemperatureInSensorUnits(input.Value.Channel);
                var formattedInputChannelTemperature = inputChannel + " " + TemperatureDataChannelName;
                var formattedInputChannelSensor = inputChannel + " " + SensorDataChannelName;
                CheckChannelExistsAndUpdate(formattedInputChannelTemperature,
                    new Temperature(temperature, inputMeasurement.PreferredUnits));
                CheckChannelExistsAndUpdate(formattedInputChannelSensor, sampleTemperatureInputUnits);
            }
        }

        /// <summary>
        /// Builds all data channels from the current settings and registers them with the feed
        /// engine. The dictionary is replaced on every connect. Duplicate channel names across
        /// loops and inputs throw on Add.
        /// </summary>
        private void SetupDataFeedChannels()
        {
            DataChannels = new Dictionary<string, DataChannel>();
            foreach (var loop in Ls336Settings.Loops)
            {
                AddOutputDataChannels(loop);
                AddInputDataChannels(loop);
            }

            foreach (var input in Ls336Settings.Inputs)
            {
                AddStandAloneInputDataChannels(input);
            }

            // The feed engine is updated through the dispatcher, which marshals the call to the UI
            // thread.
            dispatcher.Invoke(() =>
            {
                dataFeedEngine.AddRange(DataChannels.Values);
            });

            void AddOutputDataChannels(KeyValuePair<string, Loop> loop)
            {
                var output = loop.Value.Output;
                var outputPrefix = "Output " + output.Channel;
                var channel = new DataChannel(Name, outputPrefix + " Ramping",
                    "True if the output is ramping to a new setpoint, false otherwise",
                    DataType.Boolean, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
                channel = new DataChannel(Name, outputPrefix + " Control state",
                    "Current temperature control state of the output channel", DataType.String,
                    DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
            }

            void AddInputDataChannels(KeyValuePair<string, Loop> loop)
            {
                var input = loop.Value.Input;
                var channel = new DataChannel(Name, input.Channel + " " + TemperatureDataChannelName, "Measured temperature",
                    DataType.Temperature, DefaultStatusPollInterval);
                // DefaultTemperatureSensor reads AvailableSensors, which needs the driver
                // connected and queries the sensor extractor for every loop.
                channel.IsDefault = input.Channel == DefaultTemperatureSensor;
                DataChannels.Add(channel.ChannelName, channel);
                channel = new DataChannel(Name, input.Channel + " " + SensorDataChannelName, "Measured sensor reading",
                    DataType.Double, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
                channel = new DataChannel(Name, input.Channel + " " + SetPointDataChannelName, "Temperature setpoint",
                    DataType.Temperature, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
                channel = new DataChannel(Name, input.Channel + " " + HeaterPowerDataChannelName, "Heater power as %",
                    DataType.Double, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
                // The range channel is an integer code; the description lists the meaning of each
                // value.
                channel = new DataChannel(Name, input.Channel + " " + HeaterRangeDataChannelName,
                    "Heater range.  0 = Off, 1 = High, 2 = Medium, 3 = Low", DataType.Integer, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
            }

            void AddStandAloneInputDataChannels(KeyValuePair<string, Input> input)
            {
                var inputChannel = input.Value.Channel;
                var channel = new DataChannel(Name, inputChannel + " " + TemperatureDataChannelName,
                    "Measured temperature", DataType.Temperature, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
                channel = new DataChannel(Name, inputChannel + " " + SensorDataChannelName, "Measured sensor reading",
                    DataType.Double, DefaultStatusPollInterval);
                DataChannels.Add(channel.ChannelName, channel);
            }
        }

        /// <summary>
        /// Builds the text shown for the finish operation. Examples: both options give "Go to
        /// temperature X, Turn off heaters at finish"; neither gives "No changes to instrument".
        /// </summary>
        private string GetFinishOperationDescription()
        {
            var description = string.Empty;
            if (Ls336Settings.ApplyGoToTemperatureAtFinish)
                description += $"Go to temperature {Ls336Settings.TargetTemperatureAtFinish.ConvertTo(userPreferences.PreferredTemperatureUnits)}";
            if (Ls336Settings.TurnOffHeatersAtFinish)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Turn off heaters at finish";
            }

            if (string.IsNullOrEmpty(description))
                description = "No changes to instrument";

            return description;
        }

        private void DoFinishOperations(CancellationToken cancellationToken)
        {
            if (Ls336Settings.ApplyGoToTemperatureAtFinish)
            {
                // Cancelling the finish operation cancels the ramp through
                // CancelLongRunningProcesses, which cancels whatever source is in the field at
                // that moment, so the registration follows the new source created just below.
                cancellationToken.Register(CancelLongRunningProcesses);
                // Any ramp still running from a session call is cancelled first so that the finish
                // setpoint is the only one being driven.
                rampCancellationTokenSource?.Cancel();
                var newCts = new CancellationTokenSource();
                rampCancellationTokenSource = newCts;
                // This call blocks until the loop controller returns, so heaters are turned off
                // below only after the go-to-temperature finishes or is cancelled.
                GoToTemperature(Ls336Settings.TargetTemperatureAtFinish, rampCancellationTokenSource.Token);
            }

            // Heater turn-off runs after the temperature step. With both options enabled, the
            // instrument first goes to the finish temperature and then has its heaters turned off.
            if (Ls336Settings.TurnOffHeatersAtFinish)
            {
                TurnOffAllHeaters();
            }
        }

        /// <summary>
        /// A full driver is built by the factory only to take its collaborators; the settings, name
        /// and data channels of this instance are kept. Only collaborators listed here are
        /// replaced; userPreferences, dispatcher and dataFeedEngine stay as resolved in the
        /// constructor.
        /// </summary>
        private void InjectDependencies(Ls336Settings settings)
        {
            var ls336Driver = Ls336DriverFactory.Create(settings, parentContainer);
            unknownStateDeterminer = ls336Driver.unknownStateDeterminer;
            instrumentInitializer = ls336Driver.instrumentInitializer;
            curveVerifier = ls336Driver.curveVerifier;
            monitor = ls336Driver.monitor;
            stateControllers = ls336Driver.stateControllers;
            loopController = ls336Driver.loopController;
            logger = ls336Driver.logger;
            communicator = ls336Driver.communicator;
            rampCommand = ls336Driver.rampCommand;
            goToTemperatureTimeEstimator = ls336Driver.goToTemperatureTimeEstimator;
            stepSetpointChanger = ls336Driver.stepSetpointChanger;
            rampRateDomainControllers = ls336Driver.rampRateDomainControllers;
            curveCommand = ls336Driver.curveCommand;
            temperatureReader = ls336Driver.temperatureReader;
            setpointReader = ls336Driver.setpointReader;
            heaterOutputReader = ls336Driver.heaterOutputReader;
            sensorInfoExtractor = ls336Driver.sensorInfoExtractor;
            turnOffHeaterUtility = ls336Driver.turnOffHeaterUtility;
            dataService = ls336Driver.dataService;
        }

        /// <summary>
        /// Fails the connection early when the card reported by CALOPT? is not a known OptionCard
        /// value, or differs from the configured card. A configured value of None accepts whatever
        /// card is fitted.
        /// </summary>
        private void ThrowIfSpecifiedOptionCardNotFound()
        {
            var option = Communicator.Query("CALOPT?");
            if (!Enum.TryParse(option, out OptionCard optionCard))
            {
                var error = $"Invalid option card value \"{option}\" is returned from the PrisaDex 336.";
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, error);
            }

            // The compare is by enum name against the configured string, so the configured value
            // must match the enum member name exactly, including case.
            if (optionCard.ToString() != OptionCard)
            {
                // If OptionCard variable is None, then skip this error checking.
                // Goal is to have user specify the exact value.  This is to avoid error.
                if (OptionCard != PrisaDex336.OptionCard.None.ToString())
                {
                    var error = $"The Model 336 does not have the required option card ({OptionCard}).";
                    throw new InvalidInstrumentConfigurationException(communicator.InstrumentSignature, error);
                }
            }
        }

        /// <summary>
        /// The reset runs before curve verification so that curves are checked on the instrument's
        /// initialized state. A failed verification throws with the verifier's own error text.
        /// </summary>
        private void ResetInstrumentAndThrowIfCurvesAreAbsent()
        {
            instrumentInitializer.InitializeInstrument();
            if (!curveVerifier.VerifyCurves())
            {
                throw new InvalidInstrumentConfigurationException(communicator.InstrumentSignature,
                    curveVerifier.Error);
            }
        }

        /// <summary>
        /// Sets the sample input and the allowed setpoint range from the control type. One- and
        /// two-loop control use the sample loop's own input; with a dedicated sample sensor, the
        /// sample input comes from Inputs while the limits still come from the control loop. Any
        /// other control type leaves the previous values unchanged.
        /// </summary>
        private void SetSampleInputAndSetpointRanges()
        {
            string controlLoop;
            switch (ControlType)
            {
                case ControlType.OneLoop:
                case ControlType.TwoLoop:
                    controlLoop = SampleLoop;
                    var input = Loops[controlLoop].Input;
                    SampleInput = new KeyValuePair<string, Input>(controlLoop, input);
                    MaximumSetpointInPreferredUnits = Loops[controlLoop].MaximumSetpointInPreferredUnits;
                    MinimumSetpointInPreferredUnits = Loops[controlLoop].MinimumSetpointInPreferredUnits;
                    break;
                case ControlType.OneLoopWithDedicatedSampleSensor:
                    controlLoop = ControlLoop;
                    SampleInput = Inputs.GetSampleSpaceInput();
                    MaximumSetpointInPreferredUnits = Loops[controlLoop].MaximumSetpointInPreferredUnits;
                    MinimumSetpointInPreferredUnits = Loops[controlLoop].MinimumSetpointInPreferredUnits;
                    break;
            }
        }

        private void HookUpEvents()
        {
            loopController.StateChanged += LoopController_StateChanged;
            loopController.TemperatureSettled += LoopController_TemperatureSettled;
            loopController.GoToTemperatureCanceled += LoopController_GoToTemperatureCanceled;
            loopController.SensorErrorDetected += LoopController_SensorErrorDetected;
            loopController.HeaterErrorDetected += LoopController_HeaterErrorDetected;
            loopController.UnexpectedHeaterOffDetected += LoopController_UnexpectedHeaterOffDetected;
            loopController.HeaterFullPowerDetected += LoopController_HeaterFullPowerDetected;
            monitor.TemperatureMeasurementsUpdated += Monitor_TemperatureMeasurementsUpdated;
            monitor.ErrorDetectedWhileMonitoring += Monitor_ErrorDetectedWhileMonitoring;
        }

        private void UnhookEvents()
        {
            loopController.StateChanged -= LoopController_StateChanged;
            loopController.TemperatureSettled -= LoopController_TemperatureSettled;
            loopController.GoToTemperatureCanceled -= LoopController_GoToTemperatureCanceled;
            loopController.SensorErrorDetected -= LoopController_SensorErrorDetected;
            loopController.HeaterErrorDetected -= LoopController_HeaterErrorDetected;
            loopController.UnexpectedHeaterOffDetected -= LoopController_UnexpectedHeaterOffDetected;
            loopController.HeaterFullPowerDetected -= LoopController_HeaterFullPowerDetected;
            monitor.TemperatureMeasurementsUpdated -= Monitor_TemperatureMeasurementsUpdated;
            monitor.ErrorDetectedWhileMonitoring -= Monitor_ErrorDetectedWhileMonitoring;
        }

        /// <summary>
        /// The field is cleared so that later calls create a new source rather than using a
        /// disposed one.
        /// </summary>
        private void DisposeCancellationTokenSource()
        {
            rampCancellationTokenSource?.Dispose();
            rampCancellationTokenSource = null;
        }

        private void Monitor_TemperatureMeasurementsUpdated(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            OnTemperatureMeasurementsUpdated(e);
        }

        private void LoopController_TemperatureSettled(object sender, TemperatureSettledEventArgs e)
        {
            OnTemperatureSettled(e);
        }

        private void LoopController_StateChanged(object sender, StateChangedEventArgs e)
        {
            OnStateChanged(e);
        }

        /// <summary>
        /// Only the first monitoring error is forwarded; later ones are dropped because the flag is
        /// never cleared in this class, so subscribers see at most one ErrorDetectedWhileMonitoring
        /// per driver instance.
        /// </summary>
        private void Monitor_ErrorDetectedWhileMonitoring(object sender, ErrorEventArgs e)
        {
            if (!hasAlreadyRaisedErrorDetected)
            {
                hasAlreadyRaisedErrorDetected = true;
                OnErrorDetectedWhileMonitoring(e);
            }
        }

        /// <summary>
        /// On cancel, the loop controller reports where the setpoint stopped, and that replaces the
        /// destination stored when the ramp began.
        /// </summary>
        private void LoopController_GoToTemperatureCanceled(object sender, GoToTemperatureCanceledEventArgs e)
        {
            DestinationSetpointInPreferredUnits = e.SetpointInPreferredUnits;
        }

        private void LoopController_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            OnSensorErrorDetected(e);
        }

        private void LoopController_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            OnHeaterErrorDetected(e);
        }

        private void LoopController_UnexpectedHeaterOffDetected(object sender, UnexpectedHeaterOffEventArgs e)
        {
            OnUnexpectedHeaterOffDetected(e);
        }

        private void LoopController_HeaterFullPowerDetected(object sender, HeaterFullPowerEventArgs e)
        {
            OnHeaterFullPowerDetected(e);
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("Ls336Driver");
            }
        }

        /// <summary>
        /// Limits are held in preferred units and converted into the caller's units before
        /// comparing, so the check works in whatever unit the temperature was given. Both ends are
        /// inclusive.
        /// </summary>
        private void ThrowIfSetpointOutOfRange(Temperature temperature)
        {
            if (temperature.Value == null)
            {
                throw new ArgumentException("Cannot go to a null temperature value", nameof(temperature));
            }

            var minSetpoint =
                PreferredUnits.ConvertTo(temperature.Units, MinimumSetpointInPreferredUnits);
            var maxSetpoint =
                PreferredUnits.ConvertTo(temperature.Units, MaximumSetpointInPreferredUnits);
            if (temperature.Value.Value < minSetpoint || temperature.Value.Value > maxSetpoint)
            {
                throw new ArgumentOutOfRangeException(nameof(temperature), temperature,
                    $"{minSetpoint} <= setpoint <= {maxSetpoint}");
            }
        }

        /// <summary>
        /// Ramp rate must be within 0 to 100 degrees per minute inclusive; zero is accepted.
        /// </summary>
        private void ThrowIfRampRateOutOfRange(double rampRateInDegreesPerMinute)
        {
            const double minRampRate = 0.0;
            const double maxRampRate = 100.0;
            if (rampRateInDegreesPerMinute < minRampRate || rampRateInDegreesPerMinute > maxRampRate)
            {
                throw new ArgumentOutOfRangeException(nameof(rampRateInDegreesPerMinute), rampRateInDegreesPerMinute,
                    $"{minRampRate} <= Ramp rate <= {maxRampRate}");
            }
        }

        /// <summary>
        /// Surfaces a failure stored by a background go-to-temperature run exactly once: the stored
        /// exception is cleared before throwing, so the next call after the throw proceeds
        /// normally. Only the message is kept; the original type and stack trace are not rethrown.
        /// </summary>
        private void ThrowOnceIfException()
        {
            if (exception == null)
            {
                return;
            }

            // The field is cleared before the throw so that the same stored failure cannot be
            // reported twice, even if the caller catches and retries at once.
            var message = exception.Message;
            exception = null;
            throw new InvalidOperationException(message);
        }
    }
}
