/*
 * Checks the driver's life cycle and what it exposes: registering the module with a HostPlatform,
 * connecting and disconnecting, checking the option card, and the readings, sensor lists and raw
 * communication. Most tests take a connected TestDriver and query the simulator to see what
 * connecting set up. One test builds a driver without connecting so it can change settings first.
 * Another disposes its TestDriver partway through, to show that disposing disconnects and that the
 * driver's own Dispose then blocks further use.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Ls336Host;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;
using PrisaDex.PrisaDex336;
using PrisaDex.Services;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingTheModuleRegistersADriverAndItsFactory()
        {
            var host = new HostPlatform();

            // Single throws unless exactly one driver was registered; the factory must build a new
            // Ls336Driver from plain settings.
            var (driver, factory) = host.DriverRegistry.Drivers.Single();
            Assert.IsType<Ls336Driver>(driver);
            Assert.IsType<Ls336Driver>(factory(new Ls336Settings()));
            var dataService = host.Container.Resolve<ILs336ConfigurationDataService>();
            Assert.Contains("PrisaDex Oven", dataService.AvailableConfigurationFileNames);
        }

        [Fact]
        public void ConnectResetsTheInstrumentAndDisconnectTearsDown()
        {
            // There is no using here because the test disposes the TestDriver partway through.
            var test = new TestDriver();
            var driver = test.Driver;

            Assert.Equal(TemperatureControlState.Off, driver.ControlState);
            Assert.Equal("1,1,0", driver.Query("OUTMODE? 1"));
            // Connecting has already reset the instrument, so curves, output mode and range show
            // the values connect wrote.
            Assert.Equal("2;6", driver.Query("INCRV? A;INCRV? B"));
            Assert.Equal("0", driver.Query("RANGE? 2"));
            Assert.NotNull(driver.GetLatestInputMeasurement("SampleLoop"));

            // Disposing the TestDriver disconnects, so queries throw InvalidOperationException;
            // only the driver's own Dispose makes Stop throw ObjectDisposedException.
            test.Dispose();
            Assert.False(driver.Connected);
            Assert.Throws<InvalidOperationException>(() => driver.Query("KRDG? A"));
            driver.Dispose();
            Assert.Throws<ObjectDisposedException>(() => driver.Stop());
        }

        [Fact]
        public void AConfiguredOptionCardMustMatchTheInstruments()
        {
            // The option card's name is compared: "1" is the instrument's code, not the card's name.
            var test = new TestDriver(connect: false);
            ((Ls336Settings) test.Driver.Settings).OptionCard = "1";

            // The check runs when Connected is set to true, not when the setting is assigned.
            Assert.Throws<InvalidInstrumentConfigurationException>(() => test.Driver.Connected = true);
        }

        [Fact]
        public void AnOptionCardNameParsesInAnyCaseAndAnUndefinedNumberIsRejected()
        {
            Assert.Equal(OptionCard.None, "none".ToEnumOptionCard());
            Assert.Equal(OptionCard.Scanner, "scanner".ToEnumOptionCard());
            // Names match in any case, but a number that names no OptionCard value is rejected.
            Assert.Throws<InvalidEnumArgumentException>(() => "7".ToEnumOptionCard());
        }

        [Fact]
        public void ReadingsComeFromTheInstrument()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            Assert.Equal(295, driver.Temperature.Value);
            Assert.Equal(295, driver.GetTemperature("B").Value);
            Assert.Equal(295, driver.ReadSetpoint("SampleLoop").Value);
            Assert.Equal(0, driver.ReadHeaterOutput("1").OutputPercent);
            // The drift is compared to three decimal places.
            Assert.Equal(0, driver.ReadTemperatureDriftInDegreesPerMinute("SampleLoop"), 3);
            Assert.False(driver.IsTemperatureRamping);

            // A step change sets the setpoint at once, with no ramp, so it reads back as 300
            // straight away.
            driver.StepChangeSetpoint("SampleLoop", 300);
            Assert.Equal(300, driver.ReadSetpoint("SampleLoop").Value);
            Assert.Equal(300, driver.SetPointTemperature.Value);
        }

        [Fact]
        public void AnUnknownSensorIsAnError()
        {
            using var test = new TestDriver();

            // Both the Kelvin and the sensor-unit readings reject an unknown sensor name with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => test.Driver.GetTemperature("X"));
            Assert.Throws<ArgumentException>(() => test.Driver.GetTemperatureInSensorUnits("X"));
        }

        [Fact]
        public void SensorsFollowTheSettingsAndTheInstrument()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            Assert.Equal(new[] {"A", "B", "C", "D"}, driver.TemperatureSensors);
            Assert.Equal("A", driver.DefaultTemperatureSensor);
            Assert.Equal(new[] {"SampleLoop"}, driver.TemperatureControls);
            Assert.Equal("SampleLoop", driver.GetTemperatureSensorFriendlyName("A"));
            // All four inputs are listed, but only those with a configured name have an access
            // key; C and D have an empty key.
            Assert.Equal(new[] {"SampleLoop", "ControlLoop", "", ""}, driver.AvailableSensors.Select(sensor => sensor.AccessKey));
        }

        [Fact]
        public void RawCommunicationReachesTheInstrument()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            driver.Write("KRDG? B");
            // A Write of a query followed by Read returns the same reply that Query gives.
            Assert.Equal("+295.000", driver.Read());
            Assert.Equal("+295.000", driver.Query("KRDG? A", 500));
        }
    }
}
