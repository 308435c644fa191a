/*
 * Tests for Ls336Settings: its defaults, deep copy and equality, the validation of the selected
 * configuration, and what survives a save and load through JSON. Loading a settings file repairs
 * values that are missing or out of range and rejects a file that uses one key for both a loop and
 * an input. The round trip goes through a temporary file that is always deleted. A stored preset
 * is compared with the settings built in code to show that the only differences are the load-time
 * repairs.
 */
using System;
using System.IO;
using System.Linq;
using Ls336Host;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Settings;
using PrisaDex;
using PrisaDex.MLInfrastructure;
using PrisaDex.PrisaDex336.InstrumentSimulator;
using PrisaDex.Services;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test in the class.
        /// </summary>
        public SettingsTests()
        {
            // The validator resolves the product through the host's container.
            new HostPlatform();
        }

        [Fact]
        public void DefaultsStartTwoLoopsOnTheSimulator()
        {
            // New settings start on the simulator with the SampleLoop and ControlLoop loops, in
            // that order, and raise no validation errors.
            var settings = new Ls336Settings();

            Assert.IsType<SimulatorSettings>(settings.CurrentInterfaceSettings);
            Assert.Equal(ControlType.TwoLoop, settings.ControlType);
            Assert.Equal(new[] {"SampleLoop", "ControlLoop"}, settings.Loops.Keys.ToArray());
            Assert.Equal(Temperature.Kelvin(273), settings.TargetTemperatureAtFinish);
            Assert.False(settings.HasErrors);
        }

        [Fact]
        public void CopyIsEqualAndIndependent()
        {
            var settings = new Ls336Settings().CreateDefaultHms8400CcrSettings();
            settings.ShowAllOffButton = false;
            // Copy returns the base settings type, hence the cast; the copy starts out equal
            // because equality compares values.
            var copy = (Ls336Settings) settings.Copy();

            Assert.Equal(settings, copy);
            Assert.False(copy.ShowAllOffButton);
            copy.ShowAllOffButton = true;
            Assert.NotEqual(settings, copy);
            copy.ShowAllOffButton = false;
            // Changing one PID entry in the copy makes the two unequal, so the loops' nested
            // tables are copied, not shared.
            copy.Loops.First().Value.PidDomainTable.First().P += 1;
            Assert.NotEqual(settings, copy);
        }

        [Fact]
        public void AnUnknownConfigurationIsAValidationError()
        {
            // The initializer's assignment is validated at once: HasErrors is true without any
            // further call.
            var settings = new Ls336Settings {SelectedConfiguration = "No such platform"};

            Assert.True(settings.HasErrors);
            Assert.Equal(new[] {"The selected configuration must be available."}, settings.GetErrors(nameof(Ls336Settings.SelectedConfiguration)).Cast<string>());
            settings.SelectedConfiguration = "PrisaDex Oven";
            Assert.False(settings.HasErrors);
            // An empty selection is not an error; only a name that is not available is.
            settings.SelectedConfiguration = "";
            Assert.False(settings.HasErrors);
        }

        [Fact]
        public void LoadingRepairsWhatAFileLacksOrHasOutOfRange()
        {
            // Every property here is missing or out of range except ShowAllOffButton;
            // SelectedConfiguration uses the preset's builder name instead of its display name.
            var settings = new Ls336Settings
            {
                TargetTemperatureAtFinish = null, MonitorIntervalMilliseconds = 0, Minimum1XDegrees = -1, AllowedHeaterFullPowerSeconds = 10,
                MinTemperatureInKelvinFromTurningOffToOffState = 0, MaxTemperatureInKelvinFromTurningOffToOffState = 0, SimulatorModeParams = null,
                CurrentInterface = null, DefaultRealInterface = null, Log4NetCommunicationLoggerName = null,
                SelectedConfiguration = "DefaultHms8400OvenSettings", ShowAllOffButton = false
            };
            // The serial interface's settings are changed so their load-time values can be checked
            // too.
            var serial = settings.SupportedInterfaces.OfType<SerialSettings>().Single();
            serial.RecoveryTimeInMilliseconds = 10;
            serial.Parity = Ivi.Visa.SerialParity.Even;
            serial.DisableTerminationSettingsChanges = false;

            var loaded = SaveAndLoad(settings);

            Assert.Equal(Temperature.Kelvin(273), loaded.TargetTemperatureAtFinish);
            // Repairs traced: interval 0 becomes 1, Minimum1XDegrees -1 becomes 5, full-power
            // seconds 10 become 30.
            Assert.Equal(1, loaded.MonitorIntervalMilliseconds);
            Assert.Equal(5, loaded.Minimum1XDegrees);
            Assert.Equal(30, loaded.AllowedHeaterFullPowerSeconds);
            // Both zero turn-off bounds are replaced, by 290 K and 325 K.
            Assert.Equal(290, loaded.MinTemperatureInKelvinFromTurningOffToOffState);
            Assert.Equal(325, loaded.MaxTemperatureInKelvinFromTurningOffToOffState);
            Assert.Equal(SimulatorModeParams.Default, loaded.SimulatorModeParams);
            Assert.Equal("Simulator", loaded.CurrentInterface);
            Assert.Equal("NativeSerial", loaded.DefaultRealInterface);
            Assert.Equal("TemperatureControllerCommunicationLogger", loaded.Log4NetCommunicationLoggerName);
            // The builder name is mapped to the preset's display name, and ShowAllOffButton, saved
            // as false, loads as true.
            Assert.Equal("PrisaDex Oven", loaded.SelectedConfiguration);
            Assert.True(loaded.ShowAllOffButton);
            var loadedSerial = loaded.SupportedInterfaces.OfType<SerialSettings>().Single();
            // Load resets the serial recovery time, parity and termination flag, whatever the file
            // had.
            Assert.Equal(75, loadedSerial.RecoveryTimeInMilliseconds);
            Assert.Equal(Ivi.Visa.SerialParity.Odd, loadedSerial.Parity);
            Assert.True(loadedSerial.DisableTerminationSettingsChanges);
        }

        [Fact]
        public void AFileUsingAKeyForALoopAndAnInputDoesNotLoad()
        {
            var settings = new Ls336Settings();
            // A copy of SampleLoop's input is added under the loop's own key, so one key appears
            // in both Loops and Inputs.
            settings.Inputs.Add("SampleLoop", settings.Loops["SampleLoop"].Input.Copy());

            // The error is raised while loading, not while saving; GetBaseException unwraps it to
            // reach the configuration exception.
            var error = Assert.IsType<InvalidInstrumentConfigurationException>(Assert.ThrowsAny<Exception>(() => SaveAndLoad(settings)).GetBaseException());
            Assert.Equal("Keys for Loops and Inputs must be distinct.", error.Message);
        }

        /// <summary>
        /// The oven preset was saved from CreateDefaultHms8400OvenSettings; it loads equal to it
        /// once the two values the load-time repairs raise from 0 are raised there too.
        /// </summary>
        [Fact]
        public void APresetLoadsAsBuiltButForTheLoadTimeRepairs()
        {
            var built = new Ls336Settings().CreateDefaultHms8400OvenSettings();
            built.SelectedConfiguration = "PrisaDex Oven";

            // The preset is loaded by its display name through the configuration data service in
            // the container.
            var loaded = ContainerLocator.Container.Resolve<ILs336ConfigurationDataService>().LoadConfigurationFile("PrisaDex Oven");

            // Before the repaired values are applied to the built settings, the two differ.
            Assert.NotEqual(built, loaded);
            built.Minimum1XDegrees = 5;
            built.AllowedHeaterFullPowerSeconds = 30;
            Assert.Equal(built, loaded);
        }

        private static Ls336Settings SaveAndLoad(Ls336Settings settings)
        {
            // A fresh GUID names each temporary file, so concurrent runs do not share one.
            var path = Path.Combine(Path.GetTempPath(), $"ls336-{Guid.NewGuid()}.json");
            try
            {
                JsonSerializer<Ls336Settings>.SaveToFile(settings, path);
                return JsonSerializer<Ls336Settings>.CreateFromFile(path);
            }
            finally
            {
                // The file is deleted even when the load throws, as it does for the distinct-keys
                // test.
                File.Delete(path);
            }
        }
    }
}
