// Stand-in for the host platform's driver, communicator, data feed and service contracts
// (MCSPlatformCommon.*, PrisaDex.MCSPlatform.*). The classes that implement them for the host
// example are in HostServices.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Settings;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Events;
using PrisaDex.MLInfrastructure.Models;
using Prism.Events;
using DataType = PrisaDex.MLInfrastructure.Types.DataType;

namespace MCSPlatformCommon
{
    /// <summary>Imported by the driver; nothing from it is used.</summary>
    internal static class Placeholder
    {
    }
}

namespace MCSPlatformCommon.Models
{
    /// <summary>Imported by the driver; nothing from it is used.</summary>
    internal static class Placeholder
    {
    }
}

namespace MCSPlatformCommon.Communicators
{
    /// <summary>A message-based link to an instrument.</summary>
    public interface ICommunicator
    {
        string ActualResource { get; }

        string InstrumentSignature { get; }

        bool IsSimulator { get; }

        ICommunicationLogger CommunicationLogger { get; set; }

        string Connect(InterfaceSettings interfaceSettings, string idQueryCommand, string instrumentSignature);

        void Write(string command);

        string Read();

        string Query(string query);

        string Query(string query, int timeoutInMilliseconds);
    }

    public static class CommunicatorExtensions
    {
        public static void Dispose(this ICommunicator communicator) => (communicator as IDisposable)?.Dispose();
    }

    /// <summary>The host's communicator; in simulation it hands everything to SimulatorCommunicator.</summary>
    public interface ICommunicatorWithSimulator : ICommunicator
    {
        ICommunicator SimulatorCommunicator { get; set; }
    }

    public interface ICommunicationLogger
    {
        void LogWrite(string command);

        void LogRead(string response);
    }

    public class InstrumentCommunicationException : Exception
    {
        public InstrumentCommunicationException(string instrument, string message) : base(message)
        {
            Instrument = instrument;
        }

        public InstrumentCommunicationException(string instrument, string message, Exception innerException) : base(message, innerException)
        {
            Instrument = instrument;
        }

        public string Instrument { get; }
    }

    public class InvalidInstrumentConfigurationException : Exception
    {
        public InvalidInstrumentConfigurationException(string instrument, string message) : base(message)
        {
            Instrument = instrument;
        }

        public InvalidInstrumentConfigurationException(string instrument, string message, Exception innerException) : base(message, innerException)
        {
            Instrument = instrument;
        }

        public string Instrument { get; }
    }
}

namespace MCSPlatformCommon.Drivers
{
    public enum DriverCategory
    {
        Other,
        TemperatureController
    }

    public enum TemperatureControlState
    {
        [Description("Unknown")] Unknown,
        [Description("Off")] Off,
        [Description("Ramping")] Ramping,
        [Description("Paused")] Paused,
        [Description("Waiting")] Waiting,
        [Description("Settling")] Settling,
        [Description("Settled")] Settled,
        [Description("Stabilizing")] Stabilizing,
        [Description("Tripped")] Tripped,
        [Description("None")] None,
        [Description("Control")] Control,
        [Description("Ramp while setpoint is unknown")] RampWhileSetpointIsUnknown,
        [Description("Disabled")] Disabled,
        [Description("Deviation error")] DeviationError,
        [Description("Ramping to setpoint")] ControllingRampingToSetpoint,
        [Description("Settled")] ControllingSettled,
        [Description("Cold")] ControllingCold,
        [Description("PID")] ControllingPid,
        [Description("Overheat error")] OverheatError,
        [Description("Going to setpoint")] GoingToSetpoint,
        [Description("At setpoint")] AtSetpoint,
        [Description("Going to temperature")] GoingToTemperature,
        [Description("At temperature")] AtTemperature
    }

    public static class ScpiUtilities
    {
        public static string ToScpi(this bool value) => value ? "1" : "0";

        public static bool FromScpi(this string value) => value.Trim() == "1";
    }

    public interface IDriver
    {
        string DriverName { get; }

        string Name { get; }

        bool Connected { get; set; }

        DeviceSettings Settings { get; }

        event EventHandler ConnectionComplete;

        void RegisterDisconnectCallback(Action callback, int timeoutMilliseconds);
    }

    public interface ITemperatureController
    {
        IReadOnlyCollection<string> TemperatureSensors { get; }

        TemperatureControlState ControlState { get; }

        Temperature SetPointTemperature { get; }

        void StartGoToTemperature(Temperature temperature);
    }

    public static class TemperatureControllerExtensions
    {
        public static void ThrowIfSensorNameNotValid(this ITemperatureController controller, string sensorName)
        {
            if (!controller.TemperatureSensors.Contains(sensorName))
            {
                throw new ArgumentException($"'{sensorName}' is not a sensor of this temperature controller. Valid sensors: {string.Join(", ", controller.TemperatureSensors)}.", nameof(sensorName));
            }
        }
    }

    /// <summary>What a driver does when the host finishes a run.</summary>
    public class InstrumentFinishOperation
    {
        public InstrumentFinishOperation(string description, Action<CancellationToken> operation)
        {
            Description = description;
            Operation = operation;
        }

        public string Description { get; }

        public Action<CancellationToken> Operation { get; }

        public bool IsEnabled { get; set; }

        public string InstrumentName { get; set; }
    }

    public interface IDriverRegistry
    {
        void Register(IDriver driver, Func<DeviceSettings, IDriver> factory, object metadata);
    }

    public interface ITimer
    {
        TimeSpan Interval { get; set; }

        bool IsEnabled { get; }

        event EventHandler Tick;

        void Start();

        void Stop();
    }

    public interface IMonitorPaneTemplate
    {
        string Header { get; set; }

        object EmbeddedView { get; set; }

        bool ConnectionSwitchEnabled { get; set; }

        object Owner { get; }

        ITimer RefreshTimer { get; }

        string Status { get; set; }

        string Value { get; set; }

        event EventHandler TemplateClosing;

        void ReportMonitorPaneOperationException(Exception exception, string context);

        void ReportMonitorPaneOperationExceptionAndDisconnect(Exception exception, string context);

        void ReportCommunicationsError(Exception exception);

        void SetFault(string message);

        void ClearFault();

        void LogError(string message, Category category);
#if WINDOWS

        void ShowErrorDialog(string title, string message, System.Windows.MessageBoxImage icon, string details, object owner);
#endif
    }

    public interface IMonitorPaneTemplateService
    {
        int AddTemplate(IDriver driver);

        IMonitorPaneTemplate GetTemplate(int key);
    }

    public interface IUtilityTemplateService
    {
    }

    /// <summary>
    /// The host's side of a driver: name, settings, connection callbacks, data channels and the
    /// communication logger.
    /// </summary>
    public abstract class DriverBase : IDriver, INotifyPropertyChanged
    {
        private readonly List<Action> disconnectCallbacks = new List<Action>();
        private DeviceSettings settings;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ConnectionComplete;

        public abstract string DriverName { get; }

        public virtual string FriendlyName => DriverName;

        public string Name { get; set; }

        public string Description { get; protected set; }

        public string Version { get; protected set; }

        public string LastIdQueryResponse { get; protected set; }

        public abstract bool Connected { get; set; }

        public DeviceSettings Settings
        {
            get => settings;
            set
            {
                settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        public Dictionary<string, DataChannel> DataChannels { get; protected set; } = new Dictionary<string, DataChannel>();

        protected ICommunicationLogger CommunicationLogger { get; private set; }

        public abstract void Initialize();

        public abstract void Disconnect();

        public abstract void AddToMonitorPane(IMonitorPaneTemplateService templateService);

        public abstract void AddToUtilities(IUtilityTemplateService templateService);

        public abstract void CancelLongRunningProcesses();

        public abstract DeviceSettings GetDefaultSettings();

        public abstract InstrumentFinishOperation GetFinishOperation();

        public void RegisterDisconnectCallback(Action callback, int timeoutMilliseconds)
        {
            disconnectCallbacks.Add(callback);
        }

        protected void ExecuteDisconnectCallbacks()
        {
            foreach (var callback in disconnectCallbacks.ToList())
            {
                callback();
            }
        }

        protected void OnConnectedComplete() => ConnectionComplete?.Invoke(this, EventArgs.Empty);

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void ThrowIfNotConnected()
        {
            if (!Connected)
            {
                throw new InvalidOperationException($"{Name} is not connected.");
            }
        }

        /// <summary>Logs the link's traffic to the log4net logger the interface names, else the device's.</summary>
        protected void InitializeCommunicationLogger(InterfaceSettings interfaceSettings)
        {
            CommunicationLogger = new CommunicationLogger(log4net.LogManager.GetLogger(interfaceSettings.CommunicationLoggerName ?? Settings.CommunicationLoggerName ?? "Communication"), Name);
        }
    }

    internal class CommunicationLogger : ICommunicationLogger
    {
        private readonly log4net.ILog log;
        private readonly string deviceName;

        public CommunicationLogger(log4net.ILog log, string deviceName)
        {
            this.log = log;
            this.deviceName = deviceName;
        }

        public void LogWrite(string command) => log.Info($"{deviceName} <- {command}");

        public void LogRead(string response) => log.Info($"{deviceName} -> {response}");
    }
}

namespace MCSPlatformCommon.Interfaces
{
    public interface IUserPreferences
    {
        TemperatureUnits PreferredTemperatureUnits { get; }
    }

    public interface IGlobalExecutionService
    {
    }
}

namespace MCSPlatformCommon.DataFeed
{
    public interface IDataFeedEngine
    {
        void AddRange(IEnumerable<DataChannel> channels);
    }

    /// <summary>A named value of a device that the host records and shows.</summary>
    public class DataChannel
    {
        public DataChannel(string deviceName, string channelName, string description, DataType dataType, int pollIntervalMilliseconds)
        {
            DeviceName = deviceName;
            ChannelName = channelName;
            FullName = $"{deviceName}:{channelName}";
            Description = description;
            DataType = dataType;
            PollIntervalMilliseconds = pollIntervalMilliseconds;
        }

        public string DeviceName { get; }

        public string ChannelName { get; }

        public string FullName { get; set; }

        public string Description { get; }

        public DataType DataType { get; }

        public int PollIntervalMilliseconds { get; }

        public bool IsDefault { get; set; }

        public object CurrentValue { get; private set; }

        public void UpdateCurrentValue(object value) => CurrentValue = value;
    }
}

namespace PrisaDex.MCSPlatform.Interfaces
{
    public interface IProduct
    {
        string PreInstalledTemperaturePlatformConfigurationsDirectory { get; }
    }
}

namespace PrisaDex.MCSPlatform.Utilities.ViewModels
{
    using MCSPlatformCommon.Interfaces;

    /// <summary>A tab of the device settings dialog; Model is the settings it edits.</summary>
    public abstract class DeviceSettingsTabViewModelBase : Prism.Mvvm.BindableBase
    {
        protected DeviceSettingsTabViewModelBase(IEventAggregator eventAggregator, IGlobalExecutionService globalExecutionService)
        {
        }

        public string Title { get; set; }

        public DeviceSettings Model { get; set; }
    }
}
