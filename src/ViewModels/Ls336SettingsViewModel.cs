using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Events;
using MCSPlatformCommon.Interfaces;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using Prism.Events;
using System.Collections.Generic;
using System.Linq;
using PrisaDex.Services;

namespace PrisaDex.ViewModels
{
    /// <summary>
    /// The LS336 settings view model.
    /// </summary>
    public class Ls336SettingsViewModel : DeviceSettingsTabViewModelBase
    {
        private readonly ILs336ConfigurationDataService dataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls336SettingsViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="globalExecutionService">The global execution service.</param>
        /// <param name="dataService">The configuration data service.</param>
        public Ls336SettingsViewModel(IEventAggregator eventAggregator,
            IGlobalExecutionService globalExecutionService,
            ILs336ConfigurationDataService dataService)
            : base(eventAggregator, globalExecutionService)
        {
            // When the system configuration changes, the file list is refreshed and a selection
            // that no longer exists is reset.
            eventAggregator.GetEvent<SystemConfigurationChangedEvent>().Subscribe(RefreshAvailableConfigurationFileNames);
            this.dataService = dataService;
            Title = "Configuration";
        }

        /// <summary>
        /// The cast throws if Model is not an Ls336Settings.
        /// </summary>
        public Ls336Settings Settings => (Ls336Settings)this.Model;

        /// <summary>
        /// Gets or sets a value indicating whether to use a GoToTemperature task at finish.
        /// If false, an intermediate state is used for a controlled cool down.
        /// </summary>
        public bool ApplyGoToTemperatureAtFinish
        {
            get => Settings.ApplyGoToTemperatureAtFinish;
            set
            {
                // Unchanged values return early, to avoid validation runs and change
                // notifications.
                if (Settings.ApplyGoToTemperatureAtFinish == value) return;
                Settings.ApplyGoToTemperatureAtFinish = value;
                Settings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to turn off the temperature controller heaters at finish.
        /// </summary>
        public bool TurnOffHeatersAtFinish
        {
            get => Settings.TurnOffHeatersAtFinish;
            set
            {
                if (Settings.TurnOffHeatersAtFinish == value) return;
                Settings.TurnOffHeatersAtFinish = value;
                Settings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value containing the target temperature at finish.
        /// </summary>
        /// <value>This setting is only used when <see cref="ApplyGoToTemperatureAtFinish"/> is true.</value>
        public Temperature TargetTemperatureAtFinish
        {
            get => Settings.TargetTemperatureAtFinish;
            set
            {
                // Equals is called on the current value, so a null TargetTemperatureAtFinish
                // throws here.
                if (Settings.TargetTemperatureAtFinish.Equals(value)) return;
                Settings.TargetTemperatureAtFinish = value;
                Settings.ValidateModel();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the available configuration files for the LS336 that reside next to the apps execution directory.
        /// </summary>
        public IEnumerable<string> ConfigurationFiles
        {
            get
            {
                // The built-in "PrisaDex 336" entry is always first and is also the fallback
                // selection.
                var list = new List<string> {
                    Ls336Settings.DefaultSelectedConfiguration
                };

                // The list is rebuilt on every get, so each read reflects the files currently
                // reported by the data service.
                foreach (var configurationFile in this.dataService.AvailableConfigurationFileNames)
                {
                    list.Add(configurationFile);
                }

                return list;
            }
        }

        /// <summary>
        /// Gets or sets the selected configuration file.
        /// </summary>
        public string SelectedConfiguration
        {
            get => ((Ls336Settings)this.Model).SelectedConfiguration;
            // Unlike the other setters, this one does not validate or skip unchanged values, so it
            // always raises a change notification.
            set
            {
                ((Ls336Settings)this.Model).SelectedConfiguration = value;
                RaisePropertyChanged();
            }
        }

        private void RefreshAvailableConfigurationFileNames()
        {
            RaisePropertyChanged(nameof(this.ConfigurationFiles));

            // A selected file that has disappeared is replaced by the built-in default.
            if (!this.ConfigurationFiles.Contains(this.SelectedConfiguration))
            {
                this.SelectedConfiguration = Ls336Settings.DefaultSelectedConfiguration;
            }
        }
    }
}
