using System.Linq;
using Ls336Host;
using MCSPlatformCommon.Settings;
using PrisaDex;
using PrisaDex.MLInfrastructure;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            // The validator resolves the product through the host's container.
            new HostPlatform();
        }

        [Fact]
        public void DefaultsStartTwoLoopsOnTheSimulator()
        {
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
            var copy = (Ls336Settings) settings.Copy();

            Assert.Equal(settings, copy);
            copy.Loops.First().Value.PidDomainTable.First().P += 1;
            Assert.NotEqual(settings, copy);
        }

        [Fact]
        public void AnUnknownConfigurationIsAValidationError()
        {
            var settings = new Ls336Settings {SelectedConfiguration = "No such platform"};

            Assert.True(settings.HasErrors);
            settings.SelectedConfiguration = "PrisaDex Oven";
            Assert.False(settings.HasErrors);
        }
    }
}
