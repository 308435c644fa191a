/*
 * Builds an Ls336Driver inside a child dependency-injection container made from the caller's
 * container. Create first places the loggers, a shared timestamp, the communicator, the option
 * card value and the settings into that child as fixed instances. It then registers the simulator,
 * state groups, detectors, domain controllers, commands, queries and validators, plus one loop
 * controller chosen by the control type. The driver is resolved only after every registration, so
 * the driver and its whole dependency graph come from this child container.
 */
using System;
using PrisaDex.InstrumentSimulator;
using PrisaDex.PrisaDex336;
using PrisaDex.PrisaDex336.InstrumentSimulator;
using PrisaDex.Logging;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.MLInfrastructure.PrismExtensions;
using log4net;
using Prism.Ioc;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Settings;
using SimulatorSettings = MCSPlatformCommon.Settings.SimulatorSettings;
using PrisaDex.DomainControllers;
using PrisaDex.Errors;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.StateMachines;
using PrisaDex.TemperatureMonitor;

namespace PrisaDex
{
    public static class Ls336DriverFactory
    {
        /// <summary>
        /// Each call makes a new child container, so the types registered with RegisterSingleton
        /// are shared inside one driver's graph but not between drivers from separate calls. Types
        /// registered with Register get a new instance on every resolve.
        /// </summary>
        public static Ls336Driver Create(Ls336Settings settings, IContainerProvider parentContainer)
        {
            // initalizing container and driver
            IContainerExtension container = parentContainer.CreateChild();

            // Configure logging
            var logger = string.IsNullOrWhiteSpace(settings.Log4NetLoggerName)
                ? null
                : LogManager.GetLogger(settings.Log4NetLoggerName);
            // A blank or whitespace logger name gives null here, and that null is passed to the
            // wrapper. The temperature and control-result loggers below follow the same pattern
            // with their own setting names.
            var instrumentLogger = new Logger(logger);

            var temperatureLogger = string.IsNullOrWhiteSpace(settings.Log4NetTemperatureLoggerName)
                ? null
                : LogManager.GetLogger(settings.Log4NetTemperatureLoggerName);
            var temperatureExclusiveLogger = new TemperatureLogger(temperatureLogger);

            var temperatureControlResultLogger = string.IsNullOrWhiteSpace(settings.Log4NetTemperatureControlResultLoggerName)
                ? null
                : LogManager.GetLogger(settings.Log4NetTemperatureControlResultLoggerName);
            // ILoggerFacade must be resolvable from the parent. Registering that exact object in
            // the child on the next line makes child resolutions receive the parent's instance.
            var parentLoggerFacade = parentContainer.Resolve<PrisaDex.MLInfrastructure.Interfaces.ILoggerFacade>();
            container.RegisterInstance(parentLoggerFacade);
            var goToTemperatureResultLogger = new GoToTemperatureResultLogger(temperatureControlResultLogger);
            container.RegisterInstance(typeof(ILogger), instrumentLogger);
            container.RegisterInstance(typeof(ITemperatureLogger), temperatureExclusiveLogger);
            container.RegisterInstance(typeof(IGoToTemperatureResultLogger), goToTemperatureResultLogger);

            // Pairs the wall-clock time at creation with a stopwatch started at the same moment.
            // Registering it as one instance gives every component that asks for ITimestamp the
            // same starting point.
            var timestamp = new Timestamp(DateTime.Now, System.Diagnostics.Stopwatch.StartNew());
            container.RegisterInstance(typeof(ITimestamp),timestamp);

            //Configure Communicator
            var communicatorToUse = container.Resolve<ICommunicatorWithSimulator>();
            // The communicator is resolved once and registered under both interfaces. Consumers of
            // ICommunicator and ICommunicatorWithSimulator therefore share one object, and the
            // SimulatorCommunicator assignment further down reaches both of them.
            container.RegisterInstance(typeof(ICommunicator), communicatorToUse);
            container.RegisterInstance(typeof(ICommunicatorWithSimulator), communicatorToUse);
            
            // The option card setting is converted to its enum form and registered by that enum
            // type, so constructors can take the value directly.
            var optionCardEnum = settings.OptionCard.ToEnumOptionCard();
            container.RegisterInstance(optionCardEnum);

            //Register StateMachine
            container.RegisterSingleton<ISimulator, PrisaDex336.InstrumentSimulator.Simulator>();
            // The settings object is registered under the configuration interface. The
            // IDriftCalculator factory below reads DriftMeasurementSeconds from this registration.
            container.RegisterInstance((ITemperatureControllerConfiguration) settings);
            container.Register<ITemperatureSetpointRamper, TemperatureSetpointRamper>();
            // Only simulator interface settings attach a simulator communicator. ISimulator is
            // registered as a singleton above this resolve, so one simulator instance serves the
            // whole child container.
            var isBuildingForSimulation = settings.CurrentInterfaceSettings is SimulatorSettings;
            if (isBuildingForSimulation) communicatorToUse.SimulatorCommunicator = container.Resolve<PrisaDex336.InstrumentSimulator.Communicator>();
            container.RegisterSingleton<IUnknownStateDeterminer, UnknownStateDeterminer>();
            container.RegisterSingleton<IInstrumentInitializer, InstrumentInitializer>();
            container.RegisterSingleton<IRampCommand, RampCommand>();
            container.RegisterSingleton<IMonitor, Monitor>();
            container.RegisterSingleton<IDriftCalculators, DriftCalculators>();
            container.RegisterSingleton<IHeaterRangeDomainControllers, HeaterRangeDomainControllers>();
            container.RegisterSingleton<IPidDomainControllers, PidDomainControllers>();
            container.RegisterSingleton<IRampRateDomainControllers, RampRateDomainControllers>();
            container.RegisterSingleton<IAcceleratedRampDomainGenerators, AcceleratedRampDomainGenerators>();
            container.RegisterSingleton<IRampControllers, RampControllers>();
            container.RegisterSingleton<IOffStates, OffStates>();
            container.RegisterSingleton<IUnknownStates, UnknownStates>();
            container.RegisterSingleton<IRampingStates, RampingStates>();
            container.RegisterSingleton<IWaitingStates, WaitingStates>();
            container.RegisterSingleton<ISettlingStates, SettlingStates>();
            container.RegisterSingleton<IPausedStates, PausedStates>();
            container.RegisterSingleton<ISettledStates, SettledStates>();
            container.RegisterSingleton<ISettleDetectors, SettleDetectors>();
            container.RegisterSingleton<IStateControllers, StateControllers>();
            container.RegisterSingleton<ISensorErrorDetectors, SensorErrorDetectors>();
            container.RegisterSingleton<IHeaterErrorDetectors, HeaterErrorDetectors>();
            container.RegisterSingleton<IUnexpectedHeaterOffDetectors, UnexpectedHeaterOffDetectors>();
            container.RegisterSingleton<IHeaterFullPowerDetectors, HeaterFullPowerDetectors>();
            container.RegisterSingleton<ISensorInfoExtractor, SensorInfoExtractor>();
            container.Register<ITemperatureSetpointRamper, TemperatureSetpointRamper>();
            container.Register<IActivityChecker, ActivityChecker>();
            container.Register<IInputInitializer, InputInitializer>();
            container.Register<IOutputInitializer, OutputInitializer>();
            container.Register<ILoopInitializer, LoopInitializer>();
            container.Register<IInputChannelValidator, InputChannelValidator>();
            container.Register<IOutputChannelValidator, OutputChannelValidator>();
            container.Register<ISensorTypeValidator, SensorTypeValidator>();
            container.Register<ISensorRangeValidator, SensorRangeValidator>();
            container.Register<INumberRangeValidator, NumberRangeValidator>();
            container.Register<IEnumValueValidator<TemperatureUnits>, EnumValueValidator<TemperatureUnits>>();
            container.Register<IRangeCommand, RangeCommand>();
            container.Register<IPidCommand, PidCommand>();
            container.Register<IFrontPanelDisplayCommand, FrontPanelDisplayCommand>();
            container.Register<ICurveVerifier, CurveVerifier>();
            container.Register<ICurveQuery, CurveQuery>();
            container.Register<ICurveCommand, CurveCommand>();
            container.Register<IInTypeQuery, InTypeQuery>();
            container.Register<ITemperatureStatusQuery, TemperatureStatusQuery>();
            container.Register<IMonitorQuery, MonitorQuery>();
            container.Register<IThreadingTimerScheduler, ThreadingTimerScheduler>();
            container.Register<ISingleThreadedTimerScheduler, SingleThreadedTimerScheduler>();
            container.Register<IDriftUpdater, DriftUpdater>();
            // The factory runs on every resolve and builds a new LeastSquaresRegression each time.
            // Each instance reads the drift window in seconds from the configuration at that
            // moment, for example 60 when DriftMeasurementSeconds is 60.
            container.Register<IDriftCalculator>(() => new LeastSquaresRegression(container.Resolve<ITemperatureControllerConfiguration>().DriftMeasurementSeconds));
            container.Register<IHeaterRangeDomainController, HeaterRangeDomainController>();
            container.Register<IPidDomainController, PidDomainController>();
            container.Register<IRampRateDomainController, RampRateDomainController>();
            container.Register<IAcceleratedRampDomainGenerator, AcceleratedRampDomainGenerator>();
            container.Register<IRampController, RampController>();
            container.Register<ISetpointCommand, SetpointCommand>();
            container.Register<IState, State>();
            container.Register<IOffState, OffState>();
            container.Register<IUnknownState, UnknownState>();
            container.Register<IRampingState, RampingState>();
            container.Register<IWaitingState, WaitingState>();
            container.Register<ISettlingState, SettlingState>();
            container.Register<IPausedState, PausedState>();
            container.Register<ISettledState, SettledState>();
            container.Register<ISettleDetector, SettleDetector>();
            container.Register<IStateController, StateController>();
            container.Register<ISensorErrorDetector, SensorErrorDetector>();
            container.Register<IHeaterErrorDetector, HeaterErrorDetector>();
            container.Register<IUnexpectedHeaterOffDetector, UnexpectedHeaterOffDetector>();
            container.Register<IHeaterFullPowerDetector, HeaterFullPowerDetector>();
            container.Register<IGoToTemperatureTimeEstimator, GoToTemperatureTimeEstimator>();
            container.Register<IStepSetpointChanger, StepSetpointChanger>();
            container.Register<ISetpointQuery, SetpointQuery>();
            container.Register<IRampQuery, RampQuery>();
            container.Register<ITemperatureQuery, TemperatureQuery>();
            container.Register<ITemperatureReader, TemperatureReader>();
            container.Register<ISetpointReader, SetpointReader>();
            container.Register<IHeaterOutputReader, HeaterOutputReader>();
            container.Register<IOutModeQuery, OutModeQuery>();
            container.Register<IHeaterQuery, HeaterQuery>();
            container.Register<ITurnOffHeaterUtility, TurnOffHeaterUtility>();
            // This must run before the driver is resolved below, so that ILoopController is
            // registered by then.
            RegisterLoopController(container, settings.ControlType);

            // Resolve driver now that settings has been registered
            var driver = container.Resolve<Ls336Driver>();
            // Settings is assigned after construction, so the driver's constructor does not see
            // this value through the property. The object assigned is the same settings instance
            // registered as the configuration above.
            driver.Settings = settings;

            return driver;
        }

        /// <summary>
        /// Maps each of the three handled ControlType values to its loop controller as a singleton.
        /// Any other value matches no case and registers nothing for ILoopController here.
        /// </summary>
        private static void RegisterLoopController(IContainerRegistry container, ControlType controlType)
        {
            switch (controlType)
            {
                case ControlType.OneLoop:
                    container.RegisterSingleton<ILoopController, OneLoopController>();
                    break;
                case ControlType.OneLoopWithDedicatedSampleSensor:
                    // Chosen for the one-loop layout that also uses a dedicated sample sensor.
                    container.RegisterSingleton<ILoopController, OneLoopWithDedicatedSampleSensorController>();
                    break;
                case ControlType.TwoLoop:
                    // Chosen for the two-loop layout.
                    container.RegisterSingleton<ILoopController, TwoLoopController>();
                    break;
            }
        }
    }
}
