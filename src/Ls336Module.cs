using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;
using Prism.Ioc;
using Prism.Modularity;
using PrisaDex.Services;

namespace PrisaDex
{
    public class Ls336Module : IModule
    {
        private IContainerProvider container;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<ILs336ConfigurationDataService, Ls336ConfigurationDataService>();
#if WINDOWS
            containerRegistry.RegisterForNavigation<Views.Ls336SettingsView, ViewModels.Ls336SettingsViewModel>("Ls336SettingsView");
#endif
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The container must be stored before CreateDriver runs, because CreateDriver reads
            // this field.
            container = containerProvider;
            var driverRegistry = containerProvider.Resolve<IDriverRegistry>();
            // The driver registered with the registry is created without device settings.
            // CreateDriver is passed along as the factory for later instances built with real
            // settings.
            var driver = CreateDriver(null);

            driverRegistry.Register(driver, CreateDriver, null);
        }

        private Ls336Driver CreateDriver(DeviceSettings settings)
        {
            // Every driver made here is constructed from the module's container, not from a
            // per-driver child container.
            return new Ls336Driver(container) {Settings = settings};
        }
    }
}
