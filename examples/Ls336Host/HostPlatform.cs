/*
 * Builds the environment a module expects from its host, then creates drivers for a script runner.
 * The constructor configures log4net and fills a Unity container with shared host services. It
 * publishes that container through the Prism container locator. Only then does it run the module's
 * registration and initialization, so the module can resolve those services. The driver registry,
 * data feed engine and monitor pane service are kept as properties, so callers reach the same
 * instances the module sees.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Config;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.DataFeed;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Host;
using MCSPlatformCommon.Interfaces;
using MCSPlatformCommon.Settings;
using PrisaDex;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MLInfrastructure.Interfaces;
using Prism.Events;
using Prism.Ioc;

namespace Ls336Host
{
    /// <summary>
    /// The host's part: the container with the host services, log4net, and the module loaded as
    /// the host loads it.
    /// </summary>
    public class HostPlatform
    {
        public HostPlatform()
        {
            // The log4net configuration is read from beside the executable, while the log
            // directory is placed under the current working directory.
            var baseDirectory = AppContext.BaseDirectory;
            // Set before Configure, so a log4net configuration that refers to the LogDirectory
            // property already sees its value.
            log4net.GlobalContext.Properties["LogDirectory"] = Path.Combine(Environment.CurrentDirectory, "logs");
            XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(HostPlatform).Assembly), new FileInfo(Path.Combine(baseDirectory, "log4net.config")));

            Container = new UnityContainerExtension();
            // Code that resolves through the static locator gets this same container.
            ContainerLocator.SetContainerExtension(Container);
            // Auto-property initializers run before the constructor body, so the instances
            // registered here are the ones exposed by the properties below.
            Container.RegisterInstance<IDriverRegistry>(DriverRegistry);
            Container.RegisterInstance<IDataFeedEngine>(DataFeedEngine);
            Container.RegisterInstance<IMonitorPaneTemplateService>(MonitorPaneTemplateService);
            Container.RegisterInstance<IDispatcherService>(new DispatcherService());
            Container.RegisterInstance<IUserPreferences>(new UserPreferences());
            Container.RegisterInstance<ILoggerFacade>(new LoggerFacade());
            Container.RegisterInstance<IProduct>(new Product(Path.Combine(baseDirectory, "Configurations")));
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // Registered as types rather than instances, so each resolve builds a new object.
            Container.Register<IWaiter, Waiter>();
            Container.Register<ICommunicatorWithSimulator, CommunicatorWithSimulator>();

            var module = new Ls336Module();
            // Registration comes before initialization, so the module's types are in place when
            // OnInitialized runs.
            module.RegisterTypes(Container);
            module.OnInitialized(Container);
        }

        public UnityContainerExtension Container { get; }

        public DriverRegistry DriverRegistry { get; } = new DriverRegistry();

        public DataFeedEngine DataFeedEngine { get; } = new DataFeedEngine();

        public MonitorPaneTemplateService MonitorPaneTemplateService { get; } = new MonitorPaneTemplateService();

        /// <summary>A driver from the module's registered factory, added to the monitor pane (an error is printed).</summary>
        public Ls336Driver CreateDriver(DeviceSettings settings)
        {
            // Single throws unless exactly one driver is registered, which is the one the module
            // added during registration.
            var driver = (Ls336Driver) DriverRegistry.Drivers.Single().Factory(settings);
            try
            {
                driver.AddToMonitorPane(MonitorPaneTemplateService);
            }
            catch (Exception exception)
            {
                // A monitor pane failure is only printed, and the driver is still returned and
                // usable.
                Console.WriteLine($"error: {exception.Message}");
            }
            return driver;
        }
    }
}
