/*
 * Holds the serializable configuration of a temperature controller driver: its communication
 * interfaces, its loop and input definitions with their temperature-domain tables, its logger
 * names and its finish-time actions. The constructor fills every value by adding the interfaces,
 * calling SetCommunicationLoggerName and finally CreateTestSettings. The two public factory
 * methods start from that same constructor and then overwrite loops, inputs and limits for an oven
 * layout or a CCR layout. Copy and Equals each list the data members by hand, so a new member has
 * to be added to both. After a DataContract load, OnDeserialized fills in missing members, clamps
 * numeric limits, renames three stored configuration names, rejects duplicate loop and input keys
 * and re-locks the interface settings.
 */
namespace PrisaDex
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using FluentValidation;
    using FluentValidation.Results;
    using PrisaDex.DomainControllers;
    using PrisaDex.PrisaDex336.InstrumentSimulator;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using MCSPlatformCommon.Settings;
    using MLInfrastructure;
    using MLInfrastructure.Enums;
    using Prism.Common;
    using Prism.Ioc;
    using Prism.Regions;

    /// <summary>
    /// Only members marked DataMember are serialized, so Filename, the help and category overrides
    /// and the cached validator are never written. The empty namespace puts the elements in no XML
    /// namespace. IEquatable makes generic equality comparers call the typed Equals below.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Ls336Settings : DeviceSettings, ITemperatureControllerConfiguration, IEquatable<Ls336Settings>
    {
        /// <summary>
        /// The constructor assigns this value, and OnDeserialized uses it for an empty name and for
        /// "System Configuration". Because it is a public const, other assemblies that read it
        /// compile the string into themselves.
        /// </summary>
        public const string DefaultSelectedConfiguration = "PrisaDex 336";

        /// <summary>
        /// Becomes DefaultRealInterface in the constructor. On load it is also the fallback when
        /// DefaultRealInterface is missing and the current interface is "Simulator".
        /// </summary>
        private const string PreferredRealInterface = "NativeSerial";

        /// <summary>
        /// Created on the first call to Validate and then reused. It is not a data member, so an
        /// object produced by DataContract deserialization starts with it null, and the lazy
        /// creation in Validate covers that case.
        /// </summary>
        private Ls336SettingsValidator validator;

        /// <summary>
        /// Get-only and initialized to an empty string, with no setter anywhere in this class. It
        /// is not serialized, copied or compared.
        /// </summary>
        public string Filename { get; } = string.Empty;

        public Ls336Settings()
        {
            // Both factory methods set Name and ShowAllOffButton again to these same values.
            this.Name = "Ls336";
            this.ShowAllOffButton = true;
            // OnDeserialized restores this same 273 K value when a loaded file leaves the member
            // null.
            this.TargetTemperatureAtFinish = Temperature.Kelvin(273);

            // Convert.ToUInt16 turns the int literals into the 16-bit unsigned values these
            // settings take.
            var gpibSettings = new GpibSettings { Board = Convert.ToUInt16(0), Address = Convert.ToUInt16(12) };

            // This locks termination edits for GPIB. UpdateInterfaceSettingsPermissions locks
            // termination again after a load for every interface that is a RealInterfaceSettings.
            gpibSettings.DisableTerminationSettingsChanges = true;
            gpibSettings.RecoveryTimeInMilliseconds = 75;

            // Both the serial and the termination edits start locked. After a load,
            // UpdateInterfaceSettingsPermissions forces the serial lock and Odd parity again, so a
            // file holding another parity is overridden. StopBits takes the enum's default value.
            var serialSettings = new SerialSettings
            {
                Port = "ASRL2",
                BaudRate = 57600,
                DataBits = 7,
                StopBits = default(Ivi.Visa.SerialStopBitsMode),
                Parity = Ivi.Visa.SerialParity.Odd,
                TerminationCharacter = 10,
                TerminationCharacterEnabled = true,
                TimeoutInMilliseconds = 10000,
                DisableSerialSettingsChanges = true,
                DisableTerminationSettingsChanges = true
            };
            // Each real interface gets a 75 ms recovery time. OnDeserialized enforces the same
            // figure as a floor.
            serialSettings.RecoveryTimeInMilliseconds = 75;

            // The socket timeout is 5000 ms, half of the 10000 ms used for the serial interface.
            var tcpipSocketSettings = new TcpipSocketSettings
            {
                Board = Convert.ToUInt16(0),
                IpAddress = "192.168.0.12",
                Port = Convert.ToUInt16(7777),
                TerminationCharacter = 10,
                TerminationCharacterEnabled = true,
                TimeoutInMilliseconds = 5000,
                DisableTerminationSettingsChanges = true,
            };
            tcpipSocketSettings.RecoveryTimeInMilliseconds = 75;

            // The native wrappers are built only after the serial and socket objects are fully
            // configured, recovery times included. Whatever they take from those objects at
            // construction therefore already holds the final values.
            var nativeSerialSettings = new NativeSerialSettings(serialSettings);
            var nativeTcpipSocketSettings = new NativeTcpipSocketSettings(tcpipSocketSettings);

            // Five entries are added, the two native wrappers first. SetCommunicationLoggerName
            // runs after these lines, so it reaches all five.
            this.SupportedInterfaces.Add(nativeSerialSettings);
            this.SupportedInterfaces.Add(nativeTcpipSocketSettings);
            this.SupportedInterfaces.Add(serialSettings);
            this.SupportedInterfaces.Add(tcpipSocketSettings);
            this.SupportedInterfaces.Add(gpibSettings);

            this.SetCommunicationLoggerName();

            // A new object starts on the simulator. DefaultRealInterface separately records which
            // real interface is preferred.
            this.CurrentInterface = "Simulator";
            // Gives the settings object exposed for the current interface the same 75 ms recovery
            // time as the real interfaces above.
            this.CurrentInterfaceSettings.RecoveryTimeInMilliseconds = 75;
            this.DefaultRealInterface = PreferredRealInterface;
            this.InstrumentSignature = "LSCI,MODEL336";

            // This goes through the property setter, so the validation branch in that setter can
            // already run during construction.
            this.SelectedConfiguration = DefaultSelectedConfiguration;

            // Runs last and assigns loops, inputs, logger names and limits to this object. Every
            // instance therefore begins with these values, including those from CreateNewSettings
            // and from both factory methods.
            this.CreateTestSettings();
        }

        [DataMember]
        public bool ApplyGoToTemperatureAtFinish { get; set; }

        [DataMember]
        public bool TurnOffHeatersAtFinish { get; set; }

        /// <summary>
        /// Temperature is a reference type here, since it is tested with "is null". Copy passes
        /// this object by reference rather than cloning it.
        /// </summary>
        [DataMember]
        public Temperature TargetTemperatureAtFinish { get; set; }

        /// <summary>
        /// Backing field for SelectedConfiguration. It is passed by ref to SetProperty, which
        /// writes it.
        /// </summary>
        private string selectedConfiguration;

        public override string HelpTarget => "Ls336DriverModule";

        public override string HelpContext => "Ls336Settings.html";

        public override DriverCategory DriverCategory => DriverCategory.TemperatureController;

        [DataMember]
        public string SelectedConfiguration
        {
            get => this.selectedConfiguration;

            set
            {
                // Validation runs only when SetProperty reports a change. Assigning the same
                // string a second time skips ValidateModel.
                if (this.SetProperty(ref this.selectedConfiguration, value))
                {
                    this.ValidateModel();
                }
            }
        }

        /// <summary>
        /// ThrowIfKeysForLoopsAndInputsAreNotUnique passes this name to the exception it raises.
        /// </summary>
        [DataMember]
        public string InstrumentName { get; set; }

        [DataMember]
        public string OptionCard { get; set; }

        [DataMember]
        public bool ShowAllOffButton { get; set; }

        [DataMember]
        public bool ForceReset { get; set; }

        [DataMember]
        public string Log4NetLoggerName { get; set; }

        /// <summary>
        /// The constructor path gives this the same string that SetCommunicationLoggerName puts in
        /// CommunicationLoggerName, but the two are separate members. A null value is replaced on
        /// load.
        /// </summary>
        [DataMember]
        public string Log4NetCommunicationLoggerName { get; set; }

        [DataMember]
        public string Log4NetTemperatureLoggerName { get; set; }

        [DataMember]
        public string Log4NetTemperatureControlResultLoggerName { get; set; }

        [DataMember]
        public bool StartRampFromCurrentSetpoint { get; set; }

        /// <summary>
        /// Set to 100 by CreateTestSettings and by both factories. On load it is clamped to at
        /// least 1, so a stored 0 or -5 becomes 1.
        /// </summary>
        [DataMember]
        public int MonitorIntervalMilliseconds { get; set; }

        /// <summary>
        /// Equals compares this and the other double members through MathHelper.AreEqual rather
        /// than with ==.
        /// </summary>
        [DataMember]
        public double DriftMeasurementSeconds { get; set; }

        [DataMember]
        public bool InitializeOnUnknownToRampingTransition { get; set; }

        /// <summary>
        /// TwoLoop is the value on a new object and in the CCR factory. The oven factory uses
        /// OneLoopWithDedicatedSampleSensor and points SampleLoop and ControlLoop at the same loop.
        /// </summary>
        [DataMember]
        public ControlType ControlType { get; set; }

        /// <summary>
        /// Holds a key into Loops. In the CCR factory, for example, it names "SecondaryLoop", whose
        /// input is marked as the sample-space input.
        /// </summary>
        [DataMember]
        public string SampleLoop { get; set; }

        [DataMember]
        public string ControlLoop { get; set; }

        /// <summary>
        /// Cleared in OnDeserializing and created empty on load when missing. No key here may also
        /// appear in Inputs, and the load fails if one does.
        /// </summary>
        [DataMember]
        public Loops Loops { get; set; }

        /// <summary>
        /// Holds inputs that belong to no loop. GetInput searches this collection only after Loops
        /// has no match.
        /// </summary>
        [DataMember]
        public Inputs Inputs { get; set; }

        [DataMember]
        public double StepChangeSetpointWaitTime { get; set; }

        [DataMember]
        public int UnexpectedHeaterOffDetectionCount { get; set; }

        /// <summary>
        /// Neither the constructor nor either factory sets this, so a new object holds 0. On load,
        /// a value of 0 or less becomes 5.
        /// </summary>
        [DataMember]
        public double Minimum1XDegrees { get; set; }

        [DataMember]
        public bool EnableFourLoopDisplayMode { get; set; }

        /// <summary>
        /// Copy and Equals both call members on this object, so it must not be null. OnDeserialized
        /// restores SimulatorModeParams.Default when it is.
        /// </summary>
        [DataMember]
        public SimulatorModeParams SimulatorModeParams { get; set; }

        [DataMember]
        public bool UseTemperatureReadingForDomainBoundaries { get; set; }

        /// <summary>
        /// Set to 290 by CreateTestSettings and both factories. On load it is replaced with 290
        /// only when it is 0 or less.
        /// </summary>
        [DataMember]
        public double MinTemperatureInKelvinFromTurningOffToOffState { get; set; }

        /// <summary>
        /// Set to 325 by CreateTestSettings and both factories. On load it is replaced with 325
        /// only when it is 0 or less.
        /// </summary>
        [DataMember]
        public double MaxTemperatureInKelvinFromTurningOffToOffState { get; set; }

        /// <summary>
        /// A new object and the oven factory leave this at 0, while the CCR factory sets 30. On
        /// load any value below 30 is raised to 30, so 12 becomes 30 and 45 is kept.
        /// </summary>
        [DataMember]
        public double AllowedHeaterFullPowerSeconds { get; set; }


        [DataMember]
        public bool DoNotRampWhenDescending { get; set; }

        /// <summary>
        /// Resolves a key to an Input. A loop key returns that loop's own input, and any other key
        /// is looked up in Inputs. With the oven factory's settings, "ControlLoop" gives the
        /// channel C input and "Sample" gives the channel D input.
        /// </summary>
        public Input GetInput(string key)
        {
            Input input;
            
            // Loops is searched first, so a key present in both collections would resolve to the
            // loop's input. The uniqueness check run on load keeps that case from arising in
            // loaded settings.
            if (this.Loops.TryGetValue(key, out var loop))
            {
                input = loop.Input;
            }
            else if (this.Inputs.TryGetValue(key, out var inp))
            {
                input = inp;
            }
            else
            {
                // An unknown key throws instead of returning null, so callers get no null to
                // check.
                throw new ArgumentException($"No such input with the specified key '{key}' is defined in the temperature configuration file.");
            }

            return input;
        }

        /// <summary>
        /// Produces an independent copy. Base members come from base.Copy, and every member
        /// declared here is assigned one by one.
        /// </summary>
        public override DeviceSettings Copy()
        {
            // The cast requires base.Copy to return an Ls336Settings; any other type makes it
            // throw InvalidCastException.
            var returnVal = (Ls336Settings)base.Copy();

            // Assigning through the setter runs the copy's validation branch when the value
            // changes.
            returnVal.SelectedConfiguration = this.SelectedConfiguration;
            returnVal.InstrumentName = this.InstrumentName;
            returnVal.OptionCard = this.OptionCard;
            returnVal.ShowAllOffButton = this.ShowAllOffButton;
            returnVal.ForceReset = this.ForceReset;
            returnVal.Log4NetLoggerName = this.Log4NetLoggerName;
            returnVal.Log4NetCommunicationLoggerName = this.Log4NetCommunicationLoggerName;
            returnVal.Log4NetTemperatureLoggerName = this.Log4NetTemperatureLoggerName;
            returnVal.Log4NetTemperatureControlResultLoggerName = this.Log4NetTemperatureControlResultLoggerName;
            returnVal.StartRampFromCurrentSetpoint = this.StartRampFromCurrentSetpoint;
            returnVal.MonitorIntervalMilliseconds = this.MonitorIntervalMilliseconds;
            returnVal.DriftMeasurementSeconds = this.DriftMeasurementSeconds;
            returnVal.InitializeOnUnknownToRampingTransition = this.InitializeOnUnknownToRampingTransition;
            returnVal.ControlType = this.ControlType;
            returnVal.SampleLoop = this.SampleLoop;
            returnVal.ControlLoop = this.ControlLoop;
            // Loops, Inputs and SimulatorModeParams go through their own Copy methods, and each
            // throws NullReferenceException here if the source member is null. The other members
            // are assigned directly; strings are immutable, but the Temperature object is shared.
            returnVal.Loops = this.Loops.Copy();
            returnVal.Inputs = this.Inputs.Copy();
            returnVal.StepChangeSetpointWaitTime = this.StepChangeSetpointWaitTime;
            returnVal.UnexpectedHeaterOffDetectionCount = this.UnexpectedHeaterOffDetectionCount;
            returnVal.Minimum1XDegrees = this.Minimum1XDegrees;
            returnVal.EnableFourLoopDisplayMode = this.EnableFourLoopDisplayMode;
            returnVal.SimulatorModeParams = this.SimulatorModeParams.Copy();
            returnVal.UseTemperatureReadingForDomainBoundaries = this.UseTemperatureReadingForDomainBoundaries;
            returnVal.MinTemperatureInKelvinFromTurningOffToOffState = this.MinTemperatureInKelvinFromTurningOffToOffState;
            returnVal.MaxTemperatureInKelvinFromTurningOffToOffState = this.MaxTemperatureInKelvinFromTurningOffToOffState;
            returnVal.AllowedHeaterFullPowerSeconds = this.AllowedHeaterFullPowerSeconds;
            returnVal.DoNotRampWhenDescending = this.DoNotRampWhenDescending;

            returnVal.ApplyGoToTemperatureAtFinish = this.ApplyGoToTemperatureAtFinish;
            // Both objects now refer to the same Temperature instance.
            returnVal.TargetTemperatureAtFinish = this.TargetTemperatureAtFinish;
            returnVal.TurnOffHeatersAtFinish = this.TurnOffHeatersAtFinish;
            return returnVal;
        }

        /// <summary>
        /// Opens the settings view for the given settings. Nothing on this instance is read or
        /// changed.
        /// </summary>
        public override void ShowProperties(IRegionManager regionManager, DeviceSettings deviceSettings)
        {
            // ContainerLocator is static, so the Prism container must already be set up before
            // this runs.
            var log = ContainerLocator.Container.Resolve<MLInfrastructure.Interfaces.ILoggerFacade>();
            log.Log("Show settings for the LS336 Temperature Controller", Category.Debug, Priority.None);
            // Navigation carries the deviceSettings argument, not this instance, under the key
            // "DeviceSettings".
            var parameters = new NavigationParameters { { "DeviceSettings", deviceSettings } };
            regionManager.RequestNavigate("DeviceSettingsTabRegion", "Ls336SettingsView", MLInfrastructure.PrismExtensions.NavigationUtility.Callback, parameters);
        }

        /// <summary>
        /// Compares every data member declared here as well as the base members.
        /// </summary>
        public bool Equals(Ls336Settings other)
        {
            if (other is null) return false;
            if (this == other) return true;

            // The single & does not short-circuit, so every comparison runs even after one has
            // failed. A null Loops, Inputs, SimulatorModeParams or TargetTemperatureAtFinish on
            // this object therefore throws even when an earlier member already differs.
            return base.Equals(other)
                & this.SelectedConfiguration == other.SelectedConfiguration
                & this.InstrumentName == other.InstrumentName
                & this.OptionCard == other.OptionCard
                & this.ShowAllOffButton == other.ShowAllOffButton
                & this.ForceReset == other.ForceReset
                & this.Log4NetLoggerName == other.Log4NetLoggerName
                & this.Log4NetCommunicationLoggerName == other.Log4NetCommunicationLoggerName
                & this.Log4NetTemperatureLoggerName == other.Log4NetTemperatureLoggerName
                & this.Log4NetTemperatureControlResultLoggerName == other.Log4NetTemperatureControlResultLoggerName
                & this.StartRampFromCurrentSetpoint == other.StartRampFromCurrentSetpoint
                & this.MonitorIntervalMilliseconds == other.MonitorIntervalMilliseconds
                & MathHelper.AreEqual(this.DriftMeasurementSeconds, other.DriftMeasurementSeconds)
                & this.InitializeOnUnknownToRampingTransition == other.InitializeOnUnknownToRampingTransition
                & this.ControlType == other.ControlType
                & this.SampleLoop == other.SampleLoop
                & this.ControlLoop == other.ControlLoop
                & this.Loops.Equals(other.Loops)
                & this.Inputs.Equals(other.Inputs)
                & MathHelper.AreEqual(this.StepChangeSetpointWaitTime, other.StepChangeSetpointWaitTime)
                & this.UnexpectedHeaterOffDetectionCount == other.UnexpectedHeaterOffDetectionCount
                & MathHelper.AreEqual(this.Minimum1XDegrees, other.Minimum1XDegrees)
                & this.EnableFourLoopDisplayMode == other.EnableFourLoopDisplayMode
                & this.SimulatorModeParams.Equals(other.SimulatorModeParams)
                & this.UseTemperatureReadingForDomainBoundaries == other.UseTemperatureReadingForDomainBoundaries
                & MathHelper.AreEqual(this.MinTemperatureInKelvinFromTurningOffToOffState, other.MinTemperatureInKelvinFromTurningOffToOffState)
                & MathHelper.AreEqual(this.MaxTemperatureInKelvinFromTurningOffToOffState, other.MaxTemperatureInKelvinFromTurningOffToOffState)
                & MathHelper.AreEqual(this.AllowedHeaterFullPowerSeconds, other.AllowedHeaterFullPowerSeconds)
                & this.DoNotRampWhenDescending == other.DoNotRampWhenDescending
                & this.ApplyGoToTemperatureAtFinish == other.ApplyGoToTemperatureAtFinish
                & this.TargetTemperatureAtFinish.Equals(other.TargetTemperatureAtFinish)
                & this.TurnOffHeatersAtFinish == other.TurnOffHeatersAtFinish;
        }

        /// <summary>
        /// Requires an exact runtime type match, so an object of a subclass is never equal to a
        /// plain Ls336Settings, and the reverse holds too.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (this == obj) return true;
            return obj.GetType() == this.GetType() && this.Equals((Ls336Settings)obj);
        }

        /// <summary>
        /// None of the members declared in this class feed the hash, so two objects that differ
        /// only in loops or limits hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds a new instance and leaves this one unchanged. The constructor first applies the
        /// test settings, and this method then overwrites part of them. Members it does not set
        /// keep the constructor's values: EnableFourLoopDisplayMode stays true,
        /// SelectedConfiguration stays the default, and AllowedHeaterFullPowerSeconds stays 0.
        /// </summary>
        public Ls336Settings CreateDefaultHms8400OvenSettings()
        {
            var returnVal = new Ls336Settings
            {
                Name = "Ls336",
                ShowAllOffButton = true,
            };

            // A single loop under "ControlLoop" serves as both SampleLoop and ControlLoop. The
            // sample reading instead comes from the separate "Sample" input on channel D.
            var loops = new Loops
            {
                { "ControlLoop", this.CreateDefaultHms8400OvenPrimaryLoopSettings() }
            };

            returnVal.InstrumentName = "PrisaDex336";
            returnVal.OptionCard = "Thermocouple";
            returnVal.Log4NetLoggerName = "Logger";
            returnVal.Log4NetCommunicationLoggerName = "TemperatureControllerCommunicationLogger";
            returnVal.Log4NetTemperatureLoggerName = "TemperatureMeasurementLogger";
            returnVal.Log4NetTemperatureControlResultLoggerName = "GoToTemperatureResultLogger";
            returnVal.ControlType = ControlType.OneLoopWithDedicatedSampleSensor;
            returnVal.SampleLoop = "ControlLoop";
            returnVal.ControlLoop = "ControlLoop";
            // "Sample" differs from the only loop key, "ControlLoop", so these settings pass the
            // duplicate-key check on load.
            returnVal.Inputs = new Inputs
            {
                { "Sample", this.CreateDefaultHms8400OvenSampleInputSettings() }
            };
            returnVal.Loops = loops;
            returnVal.DriftMeasurementSeconds = 3;
            returnVal.MonitorIntervalMilliseconds = 100;
            returnVal.MaxTemperatureInKelvinFromTurningOffToOffState = 325;
            returnVal.MinTemperatureInKelvinFromTurningOffToOffState = 290;
            returnVal.StepChangeSetpointWaitTime = 0.1;
            returnVal.UnexpectedHeaterOffDetectionCount = 3;
            returnVal.UseTemperatureReadingForDomainBoundaries = true;

            // The simulator starts from the default parameters. Heater output "1" matches the
            // loop's output channel, and sensor "C" matches the control input's channel.
            returnVal.SimulatorModeParams = SimulatorModeParams.Default;
            returnVal.SimulatorModeParams.HeaterOutputs["1"].Percent = 50;
            returnVal.SimulatorModeParams.Sensors["C"].SensorErrorType = TemperatureSensorStatus.T_Over;

            return returnVal;
        }

        /// <summary>
        /// Builds a new two-loop instance and leaves this one unchanged. The primary loop drives
        /// output 1 from input A, and the secondary loop drives output 2 from input D, which is the
        /// sample-space input. Inputs is empty because both sensors belong to loops.
        /// </summary>
        public Ls336Settings CreateDefaultHms8400CcrSettings()
        {
            var returnVal = new Ls336Settings
            {
                Name = "Ls336",
                ShowAllOffButton = true,
            };

            var loops = new Loops
            {
                { "PrimaryLoop", this.CreateDefaultHms8400CcrPrimaryLoopSettings() },
                { "SecondaryLoop", this.CreateDefaultHms8400CcrSecondaryLoopSettings() }
            };

            returnVal.InstrumentName = "PrisaDex336";
            returnVal.OptionCard = "None";
            returnVal.Log4NetLoggerName = "Logger";
            returnVal.Log4NetCommunicationLoggerName = "TemperatureControllerCommunicationLogger";
            returnVal.Log4NetTemperatureLoggerName = "TemperatureMeasurementLogger";
            returnVal.Log4NetTemperatureControlResultLoggerName = "GoToTemperatureResultLogger";
            returnVal.ControlType = ControlType.TwoLoop;
            returnVal.SampleLoop = "SecondaryLoop";
            returnVal.ControlLoop = "PrimaryLoop";
            returnVal.Inputs = new Inputs();
            returnVal.Loops = loops;
            returnVal.DriftMeasurementSeconds = 3;
            returnVal.MonitorIntervalMilliseconds = 100;
            returnVal.MaxTemperatureInKelvinFromTurningOffToOffState = 325;
            returnVal.MinTemperatureInKelvinFromTurningOffToOffState = 290;
            // The oven factory leaves this member at the constructor's 0, while this factory sets
            // 30.
            returnVal.AllowedHeaterFullPowerSeconds = 30;
            returnVal.StepChangeSetpointWaitTime = 0.1;
            returnVal.UnexpectedHeaterOffDetectionCount = 3;
            returnVal.UseTemperatureReadingForDomainBoundaries = true;

            // Heater outputs "1" and "2" and sensors "A" and "D" match the channels of the two
            // loops defined above.
            returnVal.SimulatorModeParams = SimulatorModeParams.Default;
            returnVal.SimulatorModeParams.HeaterOutputs["1"].Percent = 50;
            returnVal.SimulatorModeParams.HeaterOutputs["2"].Percent = 50;
            returnVal.SimulatorModeParams.Sensors["A"].SensorErrorType = TemperatureSensorStatus.T_Over;
            returnVal.SimulatorModeParams.Sensors["D"].SensorErrorType = TemperatureSensorStatus.T_Over;

            return returnVal;
        }

        /// <summary>
        /// Returns a new instance carrying the full set of constructor defaults, test loops
        /// included.
        /// </summary>
        protected override DeviceSettings CreateNewSettings()
        {
            return new Ls336Settings();
        }

        /// <summary>
        /// Creating the validator on first use also covers objects built by deserialization, where
        /// the field starts null because no initializer runs.
        /// </summary>
        protected override ValidationResult Validate()
        {
            if (this.validator == null)
            {
                this.validator = new Ls336SettingsValidator();
            }

            return this.validator.Validate(this);
        }

        /// <summary>
        /// Builds the oven's only loop: one thermocouple input on channel C in Celsius, output 1,
        /// and domain tables whose rows rise in UpperBoundary. The PID, ramp-rate and settle tables
        /// share the same nine boundaries, while the heater-range table has three.
        /// </summary>
        private Loop CreateDefaultHms8400OvenPrimaryLoopSettings()
        {
            // The sample input on channel D repeats these sensor settings. It differs only in
            // name, channel, sample-space flag and shutdown temperature.
            var input = new Input
            {
                IsSampleSpaceInput = false,
                InputName = "Control",
                PreferredUnits = TemperatureUnits.Celsius,
                Channel = "C",
                SensorType = "Thermocouple",
                CurveNumber = 12,
                Compensation = true,
                Filter = true,
                FilterPoints = 10,
                FilterWindow = 10,
                ShutdownTemperature = 1295.15
            };

            // The Output object carries no per-domain data; heater range and PID come from the
            // tables below.
            var output = new Output
            {
                Channel = "1",
                HeaterResistance = 25,
                HeaterPower = 100,
                OutputUnits = "Power"
            };

            // Three rows step from Low to Medium to High as UpperBoundary rises, and fast mode
            // uses the same range as normal mode. This instance is also set as the descending
            // table below.
            var ascendingHeaterRangeDomainTable = new HeaterRangeDomainTable
            {
                new HeaterRangeDomain { UpperBoundary = 293.16, HeaterRange = (int)HeaterRange.Low, FastModeHeaterRange = (int)HeaterRange.Low },
                new HeaterRangeDomain { UpperBoundary = 363.15, HeaterRange = (int)HeaterRange.Medium, FastModeHeaterRange = (int)HeaterRange.Medium },
                new HeaterRangeDomain { UpperBoundary = 1293.15, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High }
            };

            var pidDomainTable = new PidDomainTable
            {
                new PidDomain { UpperBoundary = 293.16, P = 0, I = 0, D = 0 },
                new PidDomain { UpperBoundary = 363.15, P = 50, I = 1, D = 0 },
                new PidDomain { UpperBoundary = 393.15, P = 50, I = 1, D = 0 },
                new PidDomain { UpperBoundary = 546.15, P = 20, I = 2, D = 0 },
                new PidDomain { UpperBoundary = 773.15, P = 20, I = 3, D = 0 },
                new PidDomain { UpperBoundary = 1023.15, P = 20, I = 4, D = 0 },
                new PidDomain { UpperBoundary = 1183.15, P = 20, I = 4, D = 0 },
                new PidDomain { UpperBoundary = 1223.15, P = 20, I = 4, D = 0 },
                new PidDomain { UpperBoundary = 1293.15, P = 20, I = 4, D = 0 }
            };

            // Going up, the rate is 10 in the lowest row and 2 in the next two. It rises to 5 and
            // then 10, and drops to 4 and 2 in the top two rows. Every multiplier is 1.
            var ascendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 293.16, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 363.15, DegreesPerMinute = 2, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 393.15, DegreesPerMinute = 2, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 546.15, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 773.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1023.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1183.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1223.15, DegreesPerMinute = 4, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1293.15, DegreesPerMinute = 2, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            // Going down, the rate is 10 in every row except the top two, which use 5. Every
            // multiplier is 1.
            var descendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 293.16, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 363.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 393.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 546.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 773.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1023.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1183.15, DegreesPerMinute = 10, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1223.15, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 1293.15, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            // The lowest row is looser, with a band of ±20 and a drift of 1.0, while every other
            // row uses ±5. The timeout is 45 minutes in every row except the top one, which allows
            // 60. Wait times are 0 in every row.
            var settleCriteriaDomainTable = new SettleCriteriaDomainTable
            {
                new SettleCriteriaDomain { UpperBoundary = 293.16, DriftPerMinute = 1.0, FastModeDriftPerMinute = 1.0, PlusMinusSettleBandDegrees = 20.0, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 363.15, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.1, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 393.15, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.1, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 546.15, DriftPerMinute = 0.3, FastModeDriftPerMinute = 0.3, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 773.15, DriftPerMinute = 0.15, FastModeDriftPerMinute = 0.15, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 1023.15, DriftPerMinute = 0.15, FastModeDriftPerMinute = 0.15, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 1183.15, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.1, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 1223.15, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.1, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 45.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 },
                new SettleCriteriaDomain { UpperBoundary = 1293.15, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.1, PlusMinusSettleBandDegrees = 5, TimeoutInMinutes = 60.0, WaitTimeInSeconds = 0.0, FastModeWaitTimeInSeconds = 0.0 }
            };

            // One row covers every boundary up to 1293.15 with an offset of 0.
            var setpointOffsetDomainTable = new SetpointOffsetDomainTable { new SetpointOffsetDomain { UpperBoundary = 1293.15, Offset = 0 } };

            // Ascending and descending heater ranges refer to one shared table instance. A change
            // made to either property's table shows up in both.
            return new Loop
            {
                Input = input,
                Output = output,
                AscendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                DescendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                PidDomainTable = pidDomainTable,
                AscendingRampRateDomainTable = ascendingRampRateDomainTable,
                DescendingRampRateDomainTable = descendingRampRateDomainTable,
                SettleCriteriaDomainTable = settleCriteriaDomainTable,
                SetpointOffsetDomainTable = setpointOffsetDomainTable,
                MaximumSetpointInPreferredUnits = 1010,
                MinimumSetpointInPreferredUnits = 20,
            };
        }

        /// <summary>
        /// Gives the oven its separate sample sensor on channel D, marked as the sample-space
        /// input. Its shutdown temperature is lower than the control input's 1295.15.
        /// </summary>
        private Input CreateDefaultHms8400OvenSampleInputSettings()
        {
            return new Input
            {
                IsSampleSpaceInput = true,
                InputName = "Sample",
                PreferredUnits = TemperatureUnits.Celsius,
                Channel = "D",
                SensorType = "Thermocouple",
                CurveNumber = 12,
                Compensation = true,
                Filter = true,
                FilterPoints = 10,
                FilterWindow = 10,
                ShutdownTemperature = 1278.15
            };
        }

        /// <summary>
        /// Builds the CCR primary loop from an NtcRtd sensor on channel A in Kelvin with curve 21.
        /// It sets AutoRange along with a ManualRange of 3, and every table shares seven boundaries
        /// from 9.99 to 450.
        /// </summary>
        private Loop CreateDefaultHms8400CcrPrimaryLoopSettings()
        {
            var input = new Input
            {
                IsSampleSpaceInput = false,
                InputName = "Primary",
                PreferredUnits = TemperatureUnits.Kelvin,
                Channel = "A",
                SensorType = "NtcRtd",
                CurveNumber = 21,
                Compensation = true,
                Filter = true,
                FilterPoints = 8,
                FilterWindow = 10,
                ShutdownTemperature = 413,
                AutoRange = true,
                ManualRange = 3
            };

            // Output 1 uses a resistance of 25 with power 100. The secondary loop's output 2 uses
            // 50 and 50.
            var output = new Output
            {
                Channel = "1",
                HeaterResistance = 25,
                HeaterPower = 100,
                OutputUnits = "Power"
            };

            // Every row selects High for both normal and fast mode. This instance is also reused
            // as the descending table.
            var ascendingHeaterRangeDomainTable = new HeaterRangeDomainTable
            {
                new HeaterRangeDomain { UpperBoundary = 9.99, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 25, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 50, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 100, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 150, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 250, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 450, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High }
            };

            // P 50, I 10 and D 0 apply across all seven rows. The secondary loop uses P 100 and I
            // 100.
            var pidDomainTable = new PidDomainTable
            {
                new PidDomain { UpperBoundary = 9.99, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 25, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 50, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 100, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 150, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 250, P = 50, I = 10, D = 0 },
                new PidDomain { UpperBoundary = 450, P = 50, I = 10, D = 0 }
            };

            // The ascending rate is 5 per minute in every row, the same as the descending table
            // below.
            var ascendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 9.99, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 25, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 50, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 100, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 150, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 250, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            var descendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 9.99, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 25, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 50, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 100, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 150, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 250, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            // The lowest row allows a band of ±0.1 and every other row ±0.05. Normal mode waits
            // 600 seconds, fast mode waits 0, and drift is 0.016 throughout.
            var settleCriteriaDomainTable = new SettleCriteriaDomainTable
            {
                new SettleCriteriaDomain { UpperBoundary = 9.99, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.1, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 25, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 50, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 100, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 150, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 250, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 450, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 }
            };

            // The offset grows with the boundary, from 0 through 0, 1, 2, 4 and 6 to 8. The
            // secondary loop repeats exactly these rows.
            var setpointOffsetDomainTable = new SetpointOffsetDomainTable
            {
                new SetpointOffsetDomain { UpperBoundary = 9.99, Offset = 0 },
                new SetpointOffsetDomain { UpperBoundary = 25, Offset = 0 },
                new SetpointOffsetDomain { UpperBoundary = 50, Offset = 1 },
                new SetpointOffsetDomain { UpperBoundary = 100, Offset = 2 },
                new SetpointOffsetDomain { UpperBoundary = 150, Offset = 4 },
                new SetpointOffsetDomain { UpperBoundary = 250, Offset = 6 },
                new SetpointOffsetDomain { UpperBoundary = 450, Offset = 8 }
            };

            // This loop's setpoint limits are 4 to 400, while the secondary loop stops at 325.
            return new Loop
            {
                Input = input,
                Output = output,
                AscendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                DescendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                PidDomainTable = pidDomainTable,
                AscendingRampRateDomainTable = ascendingRampRateDomainTable,
                DescendingRampRateDomainTable = descendingRampRateDomainTable,
                SettleCriteriaDomainTable = settleCriteriaDomainTable,
                SetpointOffsetDomainTable = setpointOffsetDomainTable,
                MaximumSetpointInPreferredUnits = 400,
                MinimumSetpointInPreferredUnits = 4,
            };
        }

        /// <summary>
        /// Builds the CCR secondary loop, whose channel D input is marked as the sample-space
        /// input. Apart from channel, curve 22, ten filter points, shutdown 405, output and PID, it
        /// repeats the primary loop's tables.
        /// </summary>
        private Loop CreateDefaultHms8400CcrSecondaryLoopSettings()
        {
            var input = new Input
            {
                IsSampleSpaceInput = true,
                InputName = "Secondary",
                PreferredUnits = TemperatureUnits.Kelvin,
                Channel = "D",
                SensorType = "NtcRtd",
                CurveNumber = 22,
                Compensation = true,
                Filter = true,
                FilterPoints = 10,
                FilterWindow = 10,
                ShutdownTemperature = 405,
                AutoRange = true,
                ManualRange = 3
            };

            // Output 2 uses a resistance of 50 with power 50, against 25 and 100 on output 1.
            var output = new Output
            {
                Channel = "2",
                HeaterResistance = 50,
                HeaterPower = 50,
                OutputUnits = "Power"
            };

            var ascendingHeaterRangeDomainTable = new HeaterRangeDomainTable
            {
                new HeaterRangeDomain { UpperBoundary = 9.99, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 25, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 50, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 100, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 150, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 250, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 450, HeaterRange = (int)HeaterRange.High, FastModeHeaterRange = (int)HeaterRange.High }
            };

            // P 100, I 100 and D 0 apply across all seven rows.
            var pidDomainTable = new PidDomainTable
            {
                new PidDomain { UpperBoundary = 9.99, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 25, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 50, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 100, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 150, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 250, P = 100, I = 100, D = 0 },
                new PidDomain { UpperBoundary = 450, P = 100, I = 100, D = 0 }
            };

            var ascendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 9.99, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 25, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 50, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 100, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 150, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 250, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            var descendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 9.99, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 25, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 50, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 100, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 150, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 250, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 5, RampRateMultiplier = 1, FastModeRampRateMultiplier = 1 }
            };

            // These settle rows match the primary loop's row for row.
            var settleCriteriaDomainTable = new SettleCriteriaDomainTable
            {
                new SettleCriteriaDomain { UpperBoundary = 9.99, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.1, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 25, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 50, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 100, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 150, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 250, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 450, DriftPerMinute = 0.016, FastModeDriftPerMinute = 0.016, PlusMinusSettleBandDegrees = 0.05, TimeoutInMinutes = 45, WaitTimeInSeconds = 600, FastModeWaitTimeInSeconds = 0 }
            };

            var setpointOffsetDomainTable = new SetpointOffsetDomainTable
            {
                new SetpointOffsetDomain { UpperBoundary = 9.99, Offset = 0 },
                new SetpointOffsetDomain { UpperBoundary = 25, Offset = 0 },
                new SetpointOffsetDomain { UpperBoundary = 50, Offset = 1 },
                new SetpointOffsetDomain { UpperBoundary = 100, Offset = 2 },
                new SetpointOffsetDomain { UpperBoundary = 150, Offset = 4 },
                new SetpointOffsetDomain { UpperBoundary = 250, Offset = 6 },
                new SetpointOffsetDomain { UpperBoundary = 450, Offset = 8 }
            };

            // Here as well, the descending heater range shares the ascending table instance.
            return new Loop
            {
                Input = input,
                Output = output,
                AscendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                DescendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                PidDomainTable = pidDomainTable,
                AscendingRampRateDomainTable = ascendingRampRateDomainTable,
                DescendingRampRateDomainTable = descendingRampRateDomainTable,
                SettleCriteriaDomainTable = settleCriteriaDomainTable,
                SetpointOffsetDomainTable = setpointOffsetDomainTable,
                MaximumSetpointInPreferredUnits = 325,
                MinimumSetpointInPreferredUnits = 4,
            };
        }

        /// <summary>
        /// Writes the default loops, logger names and limits straight onto this instance. The
        /// constructor calls it last, so each new object, factory-built ones included, starts from
        /// these values. The two inputs are made here and handed to the loop builders, which use
        /// them as given.
        /// </summary>
        private void CreateTestSettings()
        {
            // Unlike the CCR presets, both test inputs set ManualRange and ShutdownTemperature to
            // 0.
            var sampleLoopInput = new Input
            {
                InputName = "SampleLoopInput",
                AutoRange = true,
                Channel = "A",
                Compensation = true,
                CurveNumber = 2,
                Filter = true,
                FilterPoints = 10,
                FilterWindow = 5,
                IsSampleSpaceInput = true,
                SensorType = "NtcRtd",
                PreferredUnits = TemperatureUnits.Kelvin,
                ManualRange = 0,
                ShutdownTemperature = 0
            };

            var controlLoopInput = new Input
            {
                InputName = "ControlLoopInput",
                AutoRange = true,
                Channel = "B",
                Compensation = true,
                CurveNumber = 6,
                Filter = true,
                FilterPoints = 10,
                FilterWindow = 5,
                IsSampleSpaceInput = false,
                SensorType = "NtcRtd",
                PreferredUnits = TemperatureUnits.Kelvin,
                ManualRange = 0,
                ShutdownTemperature = 0
            };

            // The loop keys here match the SampleLoop and ControlLoop names assigned below.
            var loops = new Loops
            {
                { "SampleLoop", this.CreateSampleLoopSettings(sampleLoopInput) },
                { "ControlLoop", this.CreateControlLoopSettings(controlLoopInput) }
            };

            this.InstrumentName = "PrisaDex336";
            this.OptionCard = "None";
            this.Log4NetLoggerName = "Logger";
            this.Log4NetCommunicationLoggerName = "TemperatureControllerCommunicationLogger";
            this.Log4NetTemperatureLoggerName = "TemperatureMeasurementLogger";
            this.Log4NetTemperatureControlResultLoggerName = "GoToTemperatureResultLogger";
            this.DriftMeasurementSeconds = 3;
            this.DoNotRampWhenDescending = false;
            this.EnableFourLoopDisplayMode = true;
            this.ForceReset = false;
            this.InitializeOnUnknownToRampingTransition = false;
            this.MonitorIntervalMilliseconds = 100;
            this.ControlType = ControlType.TwoLoop;
            this.SampleLoop = "SampleLoop";
            this.ControlLoop = "ControlLoop";
            // Inputs starts empty because both sensors belong to loops. This also leaves nothing
            // to collide with the loop keys.
            this.Inputs = new Inputs();
            this.Loops = loops;
            this.MaxTemperatureInKelvinFromTurningOffToOffState = 325;
            this.MinTemperatureInKelvinFromTurningOffToOffState = 290;
            this.StartRampFromCurrentSetpoint = false;
            this.StepChangeSetpointWaitTime = 0.1;
            this.UnexpectedHeaterOffDetectionCount = 3;
            this.UseTemperatureReadingForDomainBoundaries = true;
            // Unlike the factories, the simulator parameters are left exactly as Default returns
            // them.
            this.SimulatorModeParams = SimulatorModeParams.Default;
        }

        /// <summary>
        /// Builds the test sample loop on output channel 1 with Current units around the input it
        /// is given. Each of its tables uses its own set of boundaries.
        /// </summary>
        private Loop CreateSampleLoopSettings(Input input)
        {
            var output = new Output
            {
                Channel = "1",
                HeaterResistance = 50,
                HeaterPower = 30,
                OutputUnits = "Current"
            };

            // Normal mode uses raw range values from 0 to 3, while fast mode uses High in every
            // row. The private enum maps 1, 2 and 3 to Low, Medium and High.
            var ascendingHeaterRangeDomainTable = new HeaterRangeDomainTable
            {
                new HeaterRangeDomain { UpperBoundary = 300, HeaterRange = 0, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 400, HeaterRange = 1, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 500, HeaterRange = 2, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 600, HeaterRange = 3, FastModeHeaterRange = (int)HeaterRange.High }
            };

            var pidDomainTable = new PidDomainTable
            {
                new PidDomain { UpperBoundary = 210, P = 0, I = 1, D = 10 },
                new PidDomain { UpperBoundary = 310, P = 0, I = 2, D = 20 },
                new PidDomain { UpperBoundary = 410, P = 0, I = 3, D = 30 },
                new PidDomain { UpperBoundary = 510, P = 0, I = 4, D = 40 },
                new PidDomain { UpperBoundary = 610, P = 0, I = 5, D = 50 }
            };

            // The ascending and descending tables use different boundaries, 220 to 620 against 230
            // to 670. Rate, multiplier and fast multiplier each step up by one unit per row, for
            // example 10, 2 and 3 in the first row.
            var ascendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 220, DegreesPerMinute = 10, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3 },
                new RampRateDomain { UpperBoundary = 320, DegreesPerMinute = 20, RampRateMultiplier = 3, FastModeRampRateMultiplier = 4 },
                new RampRateDomain { UpperBoundary = 420, DegreesPerMinute = 30, RampRateMultiplier = 4, FastModeRampRateMultiplier = 5 },
                new RampRateDomain { UpperBoundary = 520, DegreesPerMinute = 40, RampRateMultiplier = 5, FastModeRampRateMultiplier = 6 },
                new RampRateDomain { UpperBoundary = 620, DegreesPerMinute = 50, RampRateMultiplier = 6, FastModeRampRateMultiplier = 7 }
            };

            var descendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 230, DegreesPerMinute = 10, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3 },
                new RampRateDomain { UpperBoundary = 340, DegreesPerMinute = 20, RampRateMultiplier = 3, FastModeRampRateMultiplier = 4 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 30, RampRateMultiplier = 4, FastModeRampRateMultiplier = 5 },
                new RampRateDomain { UpperBoundary = 560, DegreesPerMinute = 40, RampRateMultiplier = 5, FastModeRampRateMultiplier = 6 },
                new RampRateDomain { UpperBoundary = 670, DegreesPerMinute = 50, RampRateMultiplier = 6, FastModeRampRateMultiplier = 7 }
            };

            // Two rows only. Up to 240 the band is ±1 with a 45-minute timeout and no wait; up to
            // 540 the band is ±2 with a 90-minute timeout and a 10-second wait in normal mode.
            var settleCriteriaDomainTable = new SettleCriteriaDomainTable
            {
                new SettleCriteriaDomain { UpperBoundary = 240, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.5, PlusMinusSettleBandDegrees = 1, TimeoutInMinutes = 45, WaitTimeInSeconds = 0, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 540, DriftPerMinute = 0.2, FastModeDriftPerMinute = 0.5, PlusMinusSettleBandDegrees = 2, TimeoutInMinutes = 90, WaitTimeInSeconds = 10, FastModeWaitTimeInSeconds = 0 }
            };

            // A single offset row of 0 covers boundaries up to 500.
            var setpointOffsetDomainTable = new SetpointOffsetDomainTable { new SetpointOffsetDomain { UpperBoundary = 500, Offset = 0 } };

            return new Loop
            {
                Input = input,
                Output = output,
                AscendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                DescendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                PidDomainTable = pidDomainTable,
                AscendingRampRateDomainTable = ascendingRampRateDomainTable,
                DescendingRampRateDomainTable = descendingRampRateDomainTable,
                SettleCriteriaDomainTable = settleCriteriaDomainTable,
                SetpointOffsetDomainTable = setpointOffsetDomainTable,
                MaximumSetpointInPreferredUnits = 500,
                MinimumSetpointInPreferredUnits = 200
            };
        }

        /// <summary>
        /// Builds the test control loop on output channel 2. Its ramp tables match the sample
        /// loop's, while its heater ranges, PID values, settle boundaries and offsets differ.
        /// </summary>
        private Loop CreateControlLoopSettings(Input input)
        {
            var output = new Output
            {
                Channel = "2",
                HeaterResistance = 50,
                HeaterPower = 30,
                OutputUnits = "Current"
            };

            var ascendingHeaterRangeDomainTable = new HeaterRangeDomainTable
            {
                new HeaterRangeDomain { UpperBoundary = 100, HeaterRange = 0, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 200, HeaterRange = 1, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 300, HeaterRange = 2, FastModeHeaterRange = (int)HeaterRange.High },
                new HeaterRangeDomain { UpperBoundary = 600, HeaterRange = 3, FastModeHeaterRange = (int)HeaterRange.High }
            };

            var pidDomainTable = new PidDomainTable
            {
                new PidDomain { UpperBoundary = 210, P = 0, I = 6, D = 15 },
                new PidDomain { UpperBoundary = 310, P = 0, I = 7, D = 26 },
                new PidDomain { UpperBoundary = 410, P = 0, I = 8, D = 37 },
                new PidDomain { UpperBoundary = 510, P = 0, I = 9, D = 48 },
                new PidDomain { UpperBoundary = 610, P = 0, I = 10, D = 59 }
            };

            var ascendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 220, DegreesPerMinute = 10, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3 },
                new RampRateDomain { UpperBoundary = 320, DegreesPerMinute = 20, RampRateMultiplier = 3, FastModeRampRateMultiplier = 4 },
                new RampRateDomain { UpperBoundary = 420, DegreesPerMinute = 30, RampRateMultiplier = 4, FastModeRampRateMultiplier = 5 },
                new RampRateDomain { UpperBoundary = 520, DegreesPerMinute = 40, RampRateMultiplier = 5, FastModeRampRateMultiplier = 6 },
                new RampRateDomain { UpperBoundary = 620, DegreesPerMinute = 50, RampRateMultiplier = 6, FastModeRampRateMultiplier = 7 }
            };

            var descendingRampRateDomainTable = new RampRateDomainTable
            {
                new RampRateDomain { UpperBoundary = 230, DegreesPerMinute = 10, RampRateMultiplier = 2, FastModeRampRateMultiplier = 3 },
                new RampRateDomain { UpperBoundary = 340, DegreesPerMinute = 20, RampRateMultiplier = 3, FastModeRampRateMultiplier = 4 },
                new RampRateDomain { UpperBoundary = 450, DegreesPerMinute = 30, RampRateMultiplier = 4, FastModeRampRateMultiplier = 5 },
                new RampRateDomain { UpperBoundary = 560, DegreesPerMinute = 40, RampRateMultiplier = 5, FastModeRampRateMultiplier = 6 },
                new RampRateDomain { UpperBoundary = 670, DegreesPerMinute = 50, RampRateMultiplier = 6, FastModeRampRateMultiplier = 7 }
            };

            var settleCriteriaDomainTable = new SettleCriteriaDomainTable
            {
                new SettleCriteriaDomain { UpperBoundary = 280, DriftPerMinute = 0.1, FastModeDriftPerMinute = 0.5, PlusMinusSettleBandDegrees = 1, TimeoutInMinutes = 45, WaitTimeInSeconds = 0, FastModeWaitTimeInSeconds = 0 },
                new SettleCriteriaDomain { UpperBoundary = 590, DriftPerMinute = 0.2, FastModeDriftPerMinute = 0.5, PlusMinusSettleBandDegrees = 2, TimeoutInMinutes = 90, WaitTimeInSeconds = 10, FastModeWaitTimeInSeconds = 0 }
            };

            // The offset steps 0, 1, 2 and 3 across boundaries 280, 290, 300 and 610.
            var setpointOffsetDomainTable = new SetpointOffsetDomainTable
            {
                new SetpointOffsetDomain { UpperBoundary = 280, Offset = 0 },
                new SetpointOffsetDomain { UpperBoundary = 290, Offset = 1 },
                new SetpointOffsetDomain { UpperBoundary = 300, Offset = 2 },
                new SetpointOffsetDomain { UpperBoundary = 610, Offset = 3 }
            };

            return new Loop
            {
                Input = input,
                Output = output,
                AscendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                DescendingHeaterRangeDomainTable = ascendingHeaterRangeDomainTable,
                PidDomainTable = pidDomainTable,
                AscendingRampRateDomainTable = ascendingRampRateDomainTable,
                DescendingRampRateDomainTable = descendingRampRateDomainTable,
                SettleCriteriaDomainTable = settleCriteriaDomainTable,
                SetpointOffsetDomainTable = setpointOffsetDomainTable,
                MaximumSetpointInPreferredUnits = 500,
                MinimumSetpointInPreferredUnits = 200
            };
        }

        /// <summary>
        /// Sets CommunicationLoggerName and copies it onto each supported interface. Only
        /// interfaces already in the list receive it, which is why the constructor calls this after
        /// adding all five.
        /// </summary>
        private void SetCommunicationLoggerName()
        {
           this.CommunicationLoggerName = "TemperatureControllerCommunicationLogger";

            foreach (var interfaceSettings in this.SupportedInterfaces)
            {
                interfaceSettings.CommunicationLoggerName = this.CommunicationLoggerName;
            }
        }

        /// <summary>
        /// A serializer that runs the constructor leaves its default Loops and Inputs here;
        /// clearing them stops entries from being merged with the loaded ones.
        /// DataContractSerializer does not run constructors, so both are still null and are left
        /// for the loaded members or OnDeserialized to set.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext c)
        {
            this.Loops?.Clear();
            this.Inputs?.Clear();
        }

        /// <summary>
        /// Repairs a just-loaded object. It fills in missing members, clamps numeric limits and
        /// checks loop and input keys. It then rewrites three stored configuration names, sets the
        /// recovery-time floor and re-locks interface settings, in that order.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // Raises any recovery time below 75 ms to 75, so 20 becomes 75 while 100 stays 100.
            void CheckSupportedInterfacesForInvalidRecoveryTimes()
            {
                foreach (var currentInterface in this.SupportedInterfaces)
                {
                    if (currentInterface.RecoveryTimeInMilliseconds < 75)
                    {
                        currentInterface.RecoveryTimeInMilliseconds = 75;
                    }
                }
            }

            if (TargetTemperatureAtFinish is null)
                TargetTemperatureAtFinish = Temperature.Kelvin(273);
            // Loops and Inputs must be non-null before the key check reads their Keys.
            if (this.Loops == null)
            {
                this.Loops = new Loops();
            }

            if (this.Inputs == null)
            {
                this.Inputs = new Inputs();
            }

            // Math.Max sets the lower bound: a stored 0 or a negative value becomes 1, and 250
            // stays 250.
            this.MonitorIntervalMilliseconds = Math.Max(1, this.MonitorIntervalMilliseconds);

            if (this.Minimum1XDegrees <= 0)
            {
                this.Minimum1XDegrees = 5;
            }

            if (this.MinTemperatureInKelvinFromTurningOffToOffState <= 0)
            {
                this.MinTemperatureInKelvinFromTurningOffToOffState = 290;
            }

            if (this.MaxTemperatureInKelvinFromTurningOffToOffState <= 0)
            {
                this.MaxTemperatureInKelvinFromTurningOffToOffState = 325;
            }

            if (this.AllowedHeaterFullPowerSeconds < 30)
            {
                this.AllowedHeaterFullPowerSeconds = 30;
            }

            // Runs once both collections exist. A duplicate key throws from inside this callback,
            // and the normalization steps after this line do not run.
            this.ThrowIfKeysForLoopsAndInputsAreNotUnique();

            if (this.SimulatorModeParams is null)
            {
                this.SimulatorModeParams = SimulatorModeParams.Default;
            }

            // This must come before the next block, which reads CurrentInterface.
            if (this.CurrentInterface == null)
            {
                this.CurrentInterface = "Simulator";
            }

            if (this.DefaultRealInterface == null)
            {
                // A stored current interface such as "Gpib" becomes the default real interface.
                // When the current interface is "Simulator", PreferredRealInterface is used
                // instead.
                this.DefaultRealInterface = this.CurrentInterface != "Simulator" ? this.CurrentInterface : PreferredRealInterface;
            }

            if (this.Log4NetCommunicationLoggerName == null)
            {
                this.Log4NetCommunicationLoggerName = "TemperatureControllerCommunicationLogger";
            }

            // Each assignment below goes through the setter, which can trigger validation.
            if (string.IsNullOrEmpty(this.SelectedConfiguration))
            {
                this.SelectedConfiguration = DefaultSelectedConfiguration;
            }

            // Each of these three stored names is rewritten to another name and also forces
            // ShowAllOffButton on. Any other non-empty name is kept as loaded.
            if (this.SelectedConfiguration == "System Configuration")
            {
                this.SelectedConfiguration = DefaultSelectedConfiguration;
                this.ShowAllOffButton = true;
            }

            if (this.SelectedConfiguration == "DefaultHms8400CcrSettings")
            {
                this.SelectedConfiguration = "PrisaDex CCR";
                this.ShowAllOffButton = true;
            }

            if (this.SelectedConfiguration == "DefaultHms8400OvenSettings")
            {
                this.SelectedConfiguration = "PrisaDex Oven";
                this.ShowAllOffButton = true;
            }

            // The recovery-time floor is applied before the permission locks. Both steps walk
            // SupportedInterfaces.
            CheckSupportedInterfacesForInvalidRecoveryTimes();

            // Runs last so the locks override whatever flags the file held.
            this.UpdateInterfaceSettingsPermissions();
        }

        /// <summary>
        /// Forces the edit locks, and Odd parity, onto the loaded interfaces. The three checks are
        /// independent, so an object of more than one of these types gets each matching change.
        /// </summary>
        private void UpdateInterfaceSettingsPermissions()
        {
            foreach (var inf in this.SupportedInterfaces)
            {
                if (inf is RealInterfaceSettings realInterfaceSettings)
                {
                    realInterfaceSettings.DisableTerminationSettingsChanges = true;
                }

                if (inf is SerialSettings serialSettings)
                {
                    serialSettings.DisableSerialSettingsChanges = true;
                    // Parity is forced only for SerialSettings. NativeSerialSettings gets only the
                    // lock flag.
                    serialSettings.Parity = Ivi.Visa.SerialParity.Odd;
                }

                if (inf is NativeSerialSettings nativeSerialSettings)
                {
                    nativeSerialSettings.DisableSerialSettingsChanges = true;
                }
            }
        }

        /// <summary>
        /// Puts all loop keys and input keys into one list and fails when any key repeats. Loops
        /// {"ControlLoop"} together with Inputs {"ControlLoop"} gives a count of 2 but only 1
        /// distinct key, so it throws.
        /// </summary>
        private void ThrowIfKeysForLoopsAndInputsAreNotUnique()
        {
            var keys = new List<string>();
            keys.AddRange(this.Loops.Keys);
            keys.AddRange(this.Inputs.Keys);

            // Distinct uses default string equality, which is case-sensitive, so "Sample" and
            // "sample" count as different keys.
            if (keys.Distinct().Count() != keys.Count)
            {
                throw new InvalidInstrumentConfigurationException(this.InstrumentName, "Keys for Loops and Inputs must be distinct.");
            }
        }

        /// <summary>
        /// Private to this class. The domain tables store its members as int, so Low, Medium and
        /// High become 1, 2 and 3.
        /// </summary>
        private enum HeaterRange
        {
            Low = 1,
            Medium = 2,
            High = 3
        }
    }
}
