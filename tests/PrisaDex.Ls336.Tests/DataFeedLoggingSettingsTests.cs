/*
 * Checks, through TestDriver, which builds the module's host and driver and lets each test rewrite
 * the settings first, how the Ls336 driver feeds its channels to the host's data feed engine,
 * names inputs that stand outside the loops, writes its log files, describes and runs its finish
 * operation, and applies platform presets or settings loaded from a JSON file. Tests that pass
 * connect: false look only at settings and descriptions. The logging test reads the files under
 * logs in the current directory, which persist and are appended by every test, so it compares line
 * counts taken before and after rather than absolute contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure;
using PrisaDex.Services;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>Data feed, logging, finish operation and platform configurations, through the module.</summary>
    public class DataFeedLoggingSettingsTests
    {
        [Fact]
        public void ConnectFeedsEveryChannelUnderItsFullNameAndMeasurementsUpdateIt()
        {
            using var test = new TestDriver();
            var updates = 0;
            test.Driver.TemperatureMeasurementsUpdated += (sender, e) => updates++;

            var channels = test.Host.DataFeedEngine.Channels;
            Assert.Equal(14, channels.Count);
            // A channel's FullName joins the device name, the input channel, the loop key in
            // brackets and the quantity, as in the string below.
            var temperature = channels.Single(channel => channel.FullName == "Ls336:A [SampleLoop] Temperature");
            Assert.True(temperature.IsDefault);
            // Precision 0 rounds both values to whole units before comparing, so 295.2 and 294.9
            // pass while 295.4 and 295.6 do not.
            Assert.Equal(test.Driver.Temperature.Value.Value, ((Temperature) temperature.CurrentValue).Value.Value, 0);
            // The control state channel carries text rather than a number, Off for output 2 right
            // after connecting.
            Assert.Equal("Off", channels.Single(channel => channel.FullName == "Ls336:Output 2 Control state").CurrentValue);
            // More than one update is required, so a single reading does not pass; the monitor
            // must keep delivering within five seconds.
            Assert.True(SpinWait.SpinUntil(() => updates > 1, 5000));
        }

        [Fact]
        public void AStandaloneInputIsNamedWithItsKeyOrWithoutOne()
        {
            using var test = new TestDriver(settings =>
            {
                // Copy gives a separate input that keeps the sample loop input's other settings,
                // so only the channel differs; spare is copied from holder once its channel is C
                // and then set to D.
                var holder = settings.Loops["SampleLoop"].Input.Copy();
                holder.Channel = "C";
                var spare = holder.Copy();
                spare.Channel = "D";
                settings.Inputs.Add("Holder", holder);
                // The empty key drops the bracketed part of the name, as the asserts for channel D
                // show.
                settings.Inputs.Add("", spare);
                return settings;
            });

            var names = test.Host.DataFeedEngine.Channels.Select(channel => channel.FullName).ToList();
            Assert.Contains("Ls336:C [Holder] Temperature", names);
            Assert.Contains("Ls336:C [Holder] Sensor", names);
            Assert.Contains("Ls336:D Temperature", names);
            Assert.Contains("Ls336:D Sensor", names);
        }

        [Fact]
        public void TheLoggersOfTheSettingsWriteTheirHeadersAndRows()
        {
            // The two-loop layout's header and its 28 columns (the static header text is shared
            // by the parallel tests' monitors, so it is not read here).
            const string header = "Timestamp,Driver control state,Loop control state (SampleLoop),";
            // A data row starts with a timestamp digit and has 2 + 2 × 13 = 28 fields; the header
            // starts with a letter and so is never counted. Lines drops empty lines, so line[0]
            // always exists.
            bool IsTemperatureRow(string line) => char.IsDigit(line[0]) && line.Split(',').Length == 2 + 2 * 13;
            // Counts are taken before the driver starts because the files keep lines from earlier
            // tests and runs; each assert then needs only the count to grow.
            var before = new[]
            {
                Count("temperature.csv", IsTemperatureRow), Count("gototemperatureresult.csv", line => line != GoToTemperatureResult.HeaderText),
                Count("communication.log", line => line.EndsWith("Ls336 <- CALOPT?")), Count("instrument.log", line => line.Contains("driver is created"))
            };
            // The TestDriver is disposed at the end of this block, before any file is read below.
            using (var test = new TestDriver(TestDriver.QuickSettle))
            {
                // With QuickSettle the go-to finishes quickly, and its run gives rows to both the
                // temperature file and the go-to result file.
                test.Driver.GoToTemperature(Temperature.Kelvin(295), CancellationToken.None);
            }

            Assert.Contains(Lines("temperature.csv"), line => line.StartsWith(header));
            Assert.True(Count("temperature.csv", IsTemperatureRow) > before[0]);
            Assert.Contains(GoToTemperatureResult.HeaderText, Lines("gototemperatureresult.csv"));
            Assert.True(Count("gototemperatureresult.csv", line => line != GoToTemperatureResult.HeaderText) > before[1]);
            Assert.True(Count("communication.log", line => line.EndsWith("Ls336 <- CALOPT?")) > before[2]);
            Assert.True(Count("instrument.log", line => line.Contains("driver is created")) > before[3]);
        }

        [Fact]
        public void FinishGoesToTheTargetThenTurnsTheHeatersOff()
        {
            using var test = new TestDriver(settings =>
            {
                settings.ApplyGoToTemperatureAtFinish = true;
                settings.TurnOffHeatersAtFinish = true;
                settings.TargetTemperatureAtFinish = Temperature.Kelvin(296);
                return TestDriver.QuickSettle(settings);
            });
            var settled = 0;
            test.Driver.TemperatureSettled += (sender, e) => settled++;

            var finish = test.Driver.GetFinishOperation();
            // Both settings show in the description, the go-to first, joined by a comma.
            Assert.Equal("Go to temperature 296 K, Turn off heaters at finish", finish.Description);
            // Operation runs to the end before returning: it settles at 296 K, which raises
            // TemperatureSettled, and then turns the heaters off, so the setpoint stays 296 while
            // output 1's range reads 0 and the state is Off.
            finish.Operation(CancellationToken.None);

            Assert.True(settled > 0);
            Assert.Equal(296, test.Driver.ReadSetpoint("SampleLoop").Value.Value, 1);
            Assert.Equal(0, test.Driver.ReadHeaterOutput("1").HeaterRange);
            Assert.Equal(TemperatureControlState.Off, test.Driver.ControlState);
        }

        [Fact]
        public void TheFinishDescriptionNamesWhatItWillDo()
        {
            using var test = new TestDriver(connect: false);
            // The cast gives the driver's own settings object, so each change below alters the
            // next description without reconnecting.
            var settings = (Ls336Settings) test.Driver.Settings;
            settings.TargetTemperatureAtFinish = Temperature.Kelvin(300);

            // A target alone does nothing: with both flags false the description is No changes to
            // instrument even though 300 K is set.
            Assert.Equal("No changes to instrument", test.Driver.GetFinishOperation().Description);
            settings.TurnOffHeatersAtFinish = true;
            Assert.Equal("Turn off heaters at finish", test.Driver.GetFinishOperation().Description);
            settings.TurnOffHeatersAtFinish = false;
            settings.ApplyGoToTemperatureAtFinish = true;
            Assert.Equal("Go to temperature 300 K", test.Driver.GetFinishOperation().Description);
        }

        [Fact]
        public void TheSelectedPresetIsAppliedUnderTheDevicesNameAndInterface()
        {
            using var test = new TestDriver(settings =>
            {
                settings.Name = "Oven1";
                settings.SelectedConfiguration = "PrisaDex Oven";
                return settings;
            });

            // Exactly two presets are expected, compared after sorting by name so the order they
            // are listed in does not matter.
            var presets = test.Host.Container.Resolve<ILs336ConfigurationDataService>().AvailableConfigurationFileNames;
            Assert.Equal(new[] {"PrisaDex CCR", "PrisaDex Oven"}, presets.OrderBy(name => name));
            var settings = (Ls336Settings) test.Driver.Settings;
            // Applying the Oven preset sets the control type and interface but keeps the name from
            // the settings, which then prefixes the channel names, as in Oven1:D.
            Assert.Equal(ControlType.OneLoopWithDedicatedSampleSensor, settings.ControlType);
            Assert.Equal("Simulator", settings.CurrentInterface);
            Assert.Equal("Oven1", test.Driver.Name);
            Assert.Contains(test.Host.DataFeedEngine.Channels, channel => channel.FullName == "Oven1:D [Sample] Temperature");
        }

        [Fact]
        public void AMissingConfigurationIsAnError()
        {
            using var test = new TestDriver(settings =>
            {
                settings.SelectedConfiguration = "No such platform";
                return settings;
            }, connect: false);

            // The missing file surfaces as an ArgumentException from the explicit apply call, and
            // SelectedConfiguration still names the missing preset afterwards.
            var error = Assert.Throws<ArgumentException>(() => test.Driver.ReadAndApplyTemperaturePlatformConfigurations());
            Assert.EndsWith("No such platform.json does not exist", error.Message);
            Assert.Equal("No such platform", ((Ls336Settings) test.Driver.Settings).SelectedConfiguration);
        }

        [Fact]
        public void ASavedFileLoadsIntoTheDriver()
        {
            var path = Path.Combine(Path.GetTempPath(), $"ls336-{Guid.NewGuid()}.json");
            var saved = new Ls336Settings {Name = "Saved", TurnOffHeatersAtFinish = true};
            // Only Name and TurnOffHeatersAtFinish differ from a new Ls336Settings, so the channel
            // name asserted below comes from the default loops, with ControlLoop on input B.
            JsonSerializer<Ls336Settings>.SaveToFile(saved, path);

            using var test = new TestDriver(_ => JsonSerializer<Ls336Settings>.CreateFromFile(path));
            // The file can be deleted right after the TestDriver is built because the settings
            // function has already read it during construction.
            File.Delete(path);

            Assert.Equal("Turn off heaters at finish", test.Driver.GetFinishOperation().Description);
            Assert.Contains(test.Host.DataFeedEngine.Channels, channel => channel.FullName == "Saved:B [ControlLoop] Temperature");
        }

        private static int Count(string file, Func<string, bool> predicate) => Lines(file).Count(predicate);

        /// <summary>A log file of the example's log4net configuration, read while it is open.</summary>
        private static string[] Lines(string file)
        {
            // The path is relative to the current directory, where the logging configuration keeps
            // its logs folder; a file not yet written counts as no lines, so a count taken before
            // any logging is 0.
            var path = Path.Combine(Environment.CurrentDirectory, "logs", file);
            if (!File.Exists(path))
            {
                return new string[0];
            }
            // FileShare.ReadWrite lets the file open while the logger still holds it for writing;
            // without it the open would fail.
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // Both CRLF and LF line ends are split on, and empty entries are dropped, including
            // the one after a final line break.
            return reader.ReadToEnd().Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
