/*
 * Tests for the view models of the 336 screens that run without WPF: the settings tab, the
 * setpoint dialog and the monitor pane's per-input rows. The settings tab is built with services
 * from the test host's container and bound straight to the driver's live settings, so edits in the
 * tab show up in the driver. The Changes helper records property-change names in the order they
 * are raised, from the moment it is called, which lets tests check exactly what a step notified.
 * Rows are built from a monitor pane template, and errors during their updates end up in that
 * template's Reports list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Events;
using PrisaDex.MonitorPane;
using PrisaDex.Services;
using PrisaDex.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>
    /// The WPF-free view models of the settings tab, the monitor pane's rows and the
    /// control-parameters dialog; their views are only compiled (net10.0-windows).
    /// </summary>
    public class ScreenViewModelTests
    {
        /// <summary>
        /// The second constructor argument is null. Model is the driver's own settings object, not
        /// a copy, so the tab's edits are read back from the driver.
        /// </summary>
        private static Ls336SettingsViewModel SettingsTab(TestDriver test) =>
            new Ls336SettingsViewModel(test.Host.Container.Resolve<IEventAggregator>(), null,
                test.Host.Container.Resolve<ILs336ConfigurationDataService>()) {Model = test.Driver.Settings};

        /// <summary>
        /// The handler stays subscribed, so the returned list keeps growing after this returns;
        /// callers subscribe after any setup steps they do not want counted.
        /// </summary>
        private static List<string> Changes(INotifyPropertyChanged source)
        {
            var names = new List<string>();
            source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void SettingsTabEditsTheFinishOptionsAndListsThePresets()
        {
            // The settings tab needs no instrument, so the driver is not connected.
            using var test = new TestDriver(connect: false);
            var tab = SettingsTab(test);
            var tabChanges = Changes(tab);
            var validations = Changes(tab.Settings);

            tab.ApplyGoToTemperatureAtFinish = true;
            tab.TargetTemperatureAtFinish = Temperature.Kelvin(300);
            tab.TurnOffHeatersAtFinish = true;

            // The presets are sorted here, so the test does not depend on the order the list comes
            // in.
            Assert.Equal(new[] {"PrisaDex 336", "PrisaDex CCR", "PrisaDex Oven"}, tab.ConfigurationFiles.OrderBy(name => name));
            // Each setter raises its own name once, in the order the setters ran.
            Assert.Equal(new[] {"ApplyGoToTemperatureAtFinish", "TargetTemperatureAtFinish", "TurnOffHeatersAtFinish"}, tabChanges);
            // Each of the three edits makes the settings raise HasErrors once.
            Assert.Equal(3, validations.Count(name => name == "HasErrors"));
            Assert.Equal(Temperature.Kelvin(300), ((Ls336Settings) test.Driver.Settings).TargetTemperatureAtFinish);
            // The finish operation's description is built from the three finish options just set.
            Assert.Equal("Go to temperature 300 K, Turn off heaters at finish", test.Driver.GetFinishOperation().Description);
        }

        [Fact]
        public void SettingsTabDoesNotRevalidateAnUnchangedValue()
        {
            using var test = new TestDriver(connect: false);
            var tab = SettingsTab(test);
            var tabChanges = Changes(tab);
            var validations = Changes(tab.Settings);

            tab.ApplyGoToTemperatureAtFinish = tab.ApplyGoToTemperatureAtFinish;
            tab.TurnOffHeatersAtFinish = tab.TurnOffHeatersAtFinish;
            tab.TargetTemperatureAtFinish = Temperature.Kelvin(273);

            Assert.Empty(tabChanges);
            Assert.Empty(validations);
        }

        [Fact]
        public void AConfigurationChangeRefreshesTheListAndDropsAVanishedSelection()
        {
            using var test = new TestDriver(connect: false);
            var tab = SettingsTab(test);
            // The selection is made before Changes subscribes, so its own notification is not
            // counted.
            tab.SelectedConfiguration = "PrisaDex Oven";
            var tabChanges = Changes(tab);
            var events = test.Host.Container.Resolve<IEventAggregator>();

            // A configuration change raises only ConfigurationFiles; the selection is kept because
            // that preset still exists.
            events.GetEvent<SystemConfigurationChangedEvent>().Publish();
            Assert.Equal(new[] {"ConfigurationFiles"}, tabChanges);
            Assert.Equal("PrisaDex Oven", tab.SelectedConfiguration);

            // A name not in the list makes the settings invalid; after the next refresh the
            // selection falls back to "PrisaDex 336" and the error clears.
            tab.Settings.SelectedConfiguration = "Removed platform";
            Assert.True(tab.Settings.HasErrors);
            events.GetEvent<SystemConfigurationChangedEvent>().Publish();
            Assert.Equal("PrisaDex 336", tab.SelectedConfiguration);
            Assert.False(tab.Settings.HasErrors);
        }

        [Fact]
        public void DialogValidatesTheSetpointAgainstTheDriversLimits()
        {
            using var test = new TestDriver();
            var driver = test.Driver;
            // The arguments are the starting setpoint, 300 K, then the driver's maximum and
            // minimum setpoints.
            var dialog = new Change336ControlParametersDialogViewModel(Temperature.Kelvin(300), driver.MaximumSetpointInPreferredUnits, driver.MinimumSetpointInPreferredUnits);
            var okChanges = 0;
            dialog.OkCommand.CanExecuteChanged += (sender, e) => okChanges++;
            // The setpoint's errors are joined with "|" so each case compares a single string.
            string Errors() => string.Join("|", dialog.GetErrors(nameof(dialog.SetPointTemperature)).Cast<string>());

            Assert.False(dialog.HasErrors);
            Assert.True(dialog.OkCommand.CanExecute());

            // One kelvin above the maximum disables OK, and the message shows the inclusive range.
            dialog.SetPointTemperature = Temperature.Kelvin(driver.MaximumSetpointInPreferredUnits + 1);
            Assert.False(dialog.OkCommand.CanExecute());
            Assert.Equal($"{driver.MinimumSetpointInPreferredUnits} <= setpoint <= {driver.MaximumSetpointInPreferredUnits}", Errors());

            dialog.SetPointTemperature = null;
            Assert.Equal("Setpoint is a required value", Errors());

            // The minimum itself is accepted, so the lower bound is inclusive.
            dialog.SetPointTemperature = Temperature.Kelvin(driver.MinimumSetpointInPreferredUnits);
            Assert.True(dialog.OkCommand.CanExecute());
            // Each of the three assignments raised CanExecuteChanged once.
            Assert.Equal(3, okChanges);

            // Cancel sets DialogResult to false and OK sets it to true.
            dialog.CancelCommand.Execute();
            Assert.False(dialog.DialogResult);
            dialog.OkCommand.Execute();
            Assert.True(dialog.DialogResult);
        }

        [Fact]
        public void RowsShowTheirInputAndOutputWhileConnected()
        {
            using var test = new TestDriver();
            var template = test.Host.MonitorPaneTemplateService.Templates.Single();
            var settings = (Ls336Settings) test.Driver.Settings;
            // One row per loop, built from its input, its output and its key; the key is kept so
            // each row can be matched to its loop.
            var rows = settings.Loops.Select(loop => (Key: loop.Key, Row: new InputMonitorViewModel(template, test.Driver, loop.Value.Input, loop.Value.Output, loop.Key))).ToList();

            foreach (var (key, row) in rows)
            {
                var loop = settings.Loops[key];
                Assert.Equal($"{loop.Input.Channel}: {loop.Input.InputName}", row.InputHeader);
                // The shown value is parsed in the current culture and must equal the driver's
                // latest reading to one decimal place.
                var shown = double.Parse(row.TemperatureValue, CultureInfo.CurrentCulture);
                Assert.Equal(test.Driver.GetLatestInputMeasurement(key).TemperatureInPreferredUnits, shown, 1);
                Assert.True(row.HasValidTemperatureReading);
                Assert.Equal("K", row.TemperatureUnits);
                // The heater output is shown as a percentage with one decimal.
                Assert.Matches(@"^\d+\.\d%$", row.HeaterOutput);
                // The loops are idle after connecting, so every output's range shows OFF.
                Assert.Equal("OFF", row.HeaterRange);
                Assert.True(row.ChangeControlParametersCommand.CanExecute());
            }
            Assert.Empty(template.Reports);

            // After disconnecting, the value, output and range show "--", the units are empty, and
            // the dialog command is disabled.
            test.Driver.Connected = false;
            var (_, first) = rows[0];
            Assert.Equal(new[] {"--", "", "--", "--"}, new[] {first.TemperatureValue, first.TemperatureUnits, first.HeaterOutput, first.HeaterRange});
            Assert.False(first.ChangeControlParametersCommand.CanExecute());
        }

        [Fact]
        public void ASensorRowHasNoControlAndAFailedReadingIsReported()
        {
            using var test = new TestDriver(settings => settings.CreateDefaultHms8400OvenSettings());
            var template = test.Host.MonitorPaneTemplateService.Templates.Single();
            var sample = ((Ls336Settings) test.Driver.Settings).Inputs.First();
            // The first input of the oven preset gets no output, so its row shows no heater values
            // and offers no control dialog.
            var sampleRow = new InputMonitorViewModel(template, test.Driver, sample.Value, null, sample.Key);
            // A key the driver does not know makes the value read fail: the row shows "--" and the
            // template receives a single report.
            var unknownRow = new InputMonitorViewModel(template, test.Driver, sample.Value, null, "NoSuchInput");

            Assert.False(sampleRow.HasAssociatedOutput);
            Assert.Equal("--", sampleRow.HeaterOutput);
            Assert.False(sampleRow.ChangeControlParametersCommand.CanExecute());
            Assert.NotEqual("--", sampleRow.TemperatureValue);
            Assert.Empty(template.Reports);

            Assert.Equal("--", unknownRow.TemperatureValue);
            Assert.StartsWith("336 monitor pane error updating temperature value", Assert.Single(template.Reports));
        }
    }
}
