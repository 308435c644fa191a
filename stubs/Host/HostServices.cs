// Stand-in for the host platform's own services, in their plainest working form, for the host
// example and the tests: driver registry, data feed, dispatcher, preferences, product, logger
// facade, monitor-pane templates and the communicator with simulator.
using System;
using System.Collections.Generic;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Settings;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;

namespace MCSPlatformCommon.Host
{
    public class DriverRegistry : IDriverRegistry
    {
        public List<(IDriver Driver, Func<DeviceSettings, IDriver> Factory)> Drivers { get; } = new List<(IDriver, Func<DeviceSettings, IDriver>)>();

        public void Register(IDriver driver, Func<DeviceSettings, IDriver> factory, object metadata) => Drivers.Add((driver, factory));
    }

    /// <summary>Keeps the channels it is given; a device's channel given again replaces the old one.</summary>
    public class DataFeedEngine : IDataFeedEngine
    {
        public List<DataChannel> Channels { get; } = new List<DataChannel>();

        public void AddRange(IEnumerable<DataChannel> channels)
        {
            lock (Channels)
            {
                foreach (var channel in channels)
                {
                    Channels.RemoveAll(old => old.DeviceName == channel.DeviceName && old.ChannelName == channel.ChannelName);
                    Channels.Add(channel);
                }
            }
        }
    }

    /// <summary>Runs the action at once on the calling thread; a console host has no UI thread.</summary>
    public class DispatcherService : IDispatcherService
    {
        public void Invoke(Action action) => action();
    }

    public class UserPreferences : IUserPreferences
    {
        public TemperatureUnits PreferredTemperatureUnits { get; set; } = TemperatureUnits.Kelvin;
    }

    public class Product : IProduct
    {
        public Product(string preInstalledTemperaturePlatformConfigurationsDirectory)
        {
            PreInstalledTemperaturePlatformConfigurationsDirectory = preInstalledTemperaturePlatformConfigurationsDirectory;
        }

        public string PreInstalledTemperaturePlatformConfigurationsDirectory { get; }
    }

    public class LoggerFacade : ILoggerFacade
    {
        private static readonly log4net.ILog PlatformLog = log4net.LogManager.GetLogger("Platform");

        public void Log(string message, Category category, Priority priority) => PlatformLog.Info($"{category}: {message}");
    }

    public class MonitorPaneTimer : ITimer
    {
        private System.Threading.Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled => timer != null;

        public event EventHandler Tick;

        public void Start() => timer = new System.Threading.Timer(_ => Tick?.Invoke(this, EventArgs.Empty), null, Interval, Interval);

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>A monitor pane with no window: it keeps what the driver shows and reports.</summary>
    public class MonitorPaneTemplate : IMonitorPaneTemplate
    {
        public string Header { get; set; }

        public object EmbeddedView { get; set; }

        public bool ConnectionSwitchEnabled { get; set; }

        public object Owner => null;

        public ITimer RefreshTimer { get; } = new MonitorPaneTimer();

        public string Status { get; set; }

        public string Value { get; set; }

        public string Fault { get; private set; }

        public List<string> Reports { get; } = new List<string>();

        /// <summary>A console pane is never closed.</summary>
        public event EventHandler TemplateClosing
        {
            add { }
            remove { }
        }

        public void ReportMonitorPaneOperationException(Exception exception, string context) => Reports.Add($"{context}: {exception.Message}");

        public void ReportMonitorPaneOperationExceptionAndDisconnect(Exception exception, string context) => Reports.Add($"{context}: {exception.Message}");

        public void ReportCommunicationsError(Exception exception) => Reports.Add(exception.Message);

        public void SetFault(string message) => Fault = message;

        public void ClearFault() => Fault = null;

        public void LogError(string message, Category category) => Reports.Add(message);

#if WINDOWS

        public void ShowErrorDialog(string title, string message, System.Windows.MessageBoxImage icon, string details, object owner) => Reports.Add($"{title}: {message}");
#endif
    }

    public class MonitorPaneTemplateService : IMonitorPaneTemplateService
    {
        public List<MonitorPaneTemplate> Templates { get; } = new List<MonitorPaneTemplate>();

        public int AddTemplate(IDriver driver)
        {
            Templates.Add(new MonitorPaneTemplate());
            return Templates.Count - 1;
        }

        public IMonitorPaneTemplate GetTemplate(int key) => Templates[key];
    }

    /// <summary>
    /// The host's communicator. With SimulatorCommunicator set, everything goes to it; otherwise
    /// it would open the real interface, and no instrument is attached to this machine.
    /// </summary>
    public class CommunicatorWithSimulator : ICommunicatorWithSimulator, IDisposable
    {
        public ICommunicator SimulatorCommunicator { get; set; }

        public string ActualResource => SimulatorCommunicator?.ActualResource ?? string.Empty;

        public string InstrumentSignature => SimulatorCommunicator?.InstrumentSignature ?? string.Empty;

        public bool IsSimulator => SimulatorCommunicator != null;

        public ICommunicationLogger CommunicationLogger
        {
            get => SimulatorCommunicator?.CommunicationLogger;
            set
            {
                if (SimulatorCommunicator != null)
                {
                    SimulatorCommunicator.CommunicationLogger = value;
                }
            }
        }

        public string Connect(InterfaceSettings interfaceSettings, string idQueryCommand, string instrumentSignature) =>
            Link.Connect(interfaceSettings, idQueryCommand, instrumentSignature);

        public void Write(string command) => Link.Write(command);

        public string Read() => Link.Read();

        public string Query(string query) => Link.Query(query);

        public string Query(string query, int timeoutInMilliseconds) => Link.Query(query, timeoutInMilliseconds);

        public void Dispose() => (SimulatorCommunicator as IDisposable)?.Dispose();

        private ICommunicator Link => SimulatorCommunicator ?? throw new InstrumentCommunicationException("Host", "No instrument is attached: only the Simulator interface can connect here.");
    }
}
