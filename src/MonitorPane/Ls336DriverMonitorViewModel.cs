/*
 * Drives the LS336 monitor pane. On connection it builds one InputMonitor row per monitored input
 * according to the control type. A 500 ms timer owned by the pane template then polls the driver,
 * updating the headline temperature, the control-state text and every row. Refresh is guarded by a
 * ManualResetEventSlim and the inRefreshCycle flag, so overlapping ticks are skipped instead of
 * stacking. The disconnect callback stops the timer and waits on that flag before writing
 * not-connected values. A Settings change rebuilds the rows on the dispatcher, and closing the
 * template stops the timer and detaches the handlers.
 */
namespace PrisaDex.MonitorPane
{
    using System;
    using System.Windows;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.MLInfrastructure.Interfaces;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using ITimer = MCSPlatformCommon.Drivers.ITimer;
    using Prism.Commands;
    using Prism.Mvvm;
    using Views;
    using ViewModels;

    public class Ls336DriverMonitorViewModel : BindableBase
    {
        /// <summary>
        /// Milliseconds between refresh ticks, applied to the template's timer in the constructor.
        /// </summary>
        private const int RefreshInterval = 500;
        private readonly ILs336Driver model;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private readonly IDispatcherService dispatcher;
        private readonly ITimer timer;
        /// <summary>
        /// Starts set. Refresh resets it on entry and sets it again in finally, so a Refresh that
        /// starts while another is running returns without doing anything.
        /// </summary>
        private readonly ManualResetEventSlim refreshResetEvent;
        /// <summary>
        /// Key of the input shown in the pane's headline value. ConfigureMonitor sets it, and it
        /// stays null until the first configuration.
        /// </summary>
        private string monitoredInputKey;
        /// <summary>
        /// Channel label appended in angle brackets to the headline value.
        /// </summary>
        private string monitoredInputChannel;
        /// <summary>
        /// True while the body of Refresh runs. Timer_Tick skips ticks while it is set, and
        /// Model_DisconnectCallback waits for it to clear.
        /// </summary>
        private bool inRefreshCycle;
        private bool isControlParametersButtonVisible;

        public Ls336DriverMonitorViewModel(ILs336Driver driver, IMonitorPaneTemplate monitorPaneTemplate, IDispatcherService dispatcher)
        {
            this.dispatcher = dispatcher;
            this.model = driver;
            this.model.ConnectionComplete += this.Model_ConnectionComplete;
            this.model.PropertyChanged += this.Model_PropertyChanged;
            this.model.RegisterDisconnectCallback(this.Model_DisconnectCallback, 750);
            this.InputMonitors = new ObservableCollection<InputMonitor>();

            this.monitorPaneTemplate = monitorPaneTemplate;
            this.monitorPaneTemplate.TemplateClosing += this.MonitorPaneTemplate_OnTemplateClosing;
            this.refreshResetEvent = new ManualResetEventSlim(true);
            // Both commands can run only while the driver reports Connected. Their
            // CanExecuteChanged is raised by hand on connect and disconnect.
            this.TurnOffAllOutputsCommand = new DelegateCommand(this.TurnOffAllOutputs, () => this.ControlEnabled);
            this.ChangeControlParametersCommand = new DelegateCommand(this.ShowChangeParametersDialog, () => this.ControlEnabled);
            // The timer belongs to the template. Timer_Tick checks the template's
            // RefreshTimer.IsEnabled, which works because this is the same timer object.
            this.timer = monitorPaneTemplate.RefreshTimer;
            this.timer.Interval = TimeSpan.FromMilliseconds(RefreshInterval);
            this.timer.Tick += this.Timer_Tick;
            // A pane made for a driver that is already connected gets no ConnectionComplete, so
            // its rows are built and polling started here.
            if (this.model.Connected)
            {
                this.Model_ConnectionComplete(this, EventArgs.Empty);
            }
            // Sets the status text at once, to "Not connected" if the driver is not connected.
            this.UpdateState();
        }

        public DelegateCommand TurnOffAllOutputsCommand { get; }

        public DelegateCommand ChangeControlParametersCommand { get; }

        public ObservableCollection<InputMonitor> InputMonitors { get; }

        /// <summary>
        /// Casts Settings to Ls336Settings, so any other settings type throws InvalidCastException
        /// when the binding reads this.
        /// </summary>
        public bool IsAllOffButtonVisible => ((Ls336Settings)this.model.Settings).ShowAllOffButton;

        /// <summary>
        /// Computed from the driver on each read. It has no change notification of its own apart
        /// from RaisePropertyChanged(null) on disconnect.
        /// </summary>
        public bool ControlEnabled => this.model.Connected;

        public bool IsControlParametersButtonVisible
        {
            get => this.isControlParametersButtonVisible;
            // SetProperty raises PropertyChanged only when the value actually changes.
            private set => SetProperty(ref this.isControlParametersButtonVisible, value);
        }

        /// <summary>
        /// Recomputed on every read. UpdateInputMonitors raises its change notification on each
        /// refresh so the binding re-reads it.
        /// </summary>
        public string SetPointTemperature => this.GenerateSetPointTemperature();

        private void Refresh()
        {
            // try to lock out the resource so no other process come in and updating while this is running
            if (!this.refreshResetEvent.IsSet)
            {
                return;
            }
            // Reset before any work, so a second call arriving meanwhile sees it clear. The
            // finally block restores it even after an exception.
            this.refreshResetEvent.Reset();
            try
            {
                this.inRefreshCycle = true;
                // Order: headline value first, then status text, then the setpoint and each row.
                this.UpdateTemperature();
                this.UpdateState();
                this.UpdateInputMonitors();
            }
            // called typically when disconnected
            catch (InstrumentCommunicationException exception)
            {
                // A communication failure here disconnects the driver and shows a dialog. Any
                // other exception is only reported.
                this.ReportCommunicationsError(exception);
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane refresh error");
            }
            finally
            {
                this.refreshResetEvent.Set();
                this.inRefreshCycle = false;
            }
        }

        private void UpdateTemperature()
        {
            try
            {
                // Communication errors from the headline reading are reported here and do not
                // reach Refresh's disconnect path.
                this.monitorPaneTemplate.Value = this.GetTemperatureText();
            }
            catch (InstrumentCommunicationException exception)
            {
                this.monitorPaneTemplate.ReportCommunicationsError(exception);
            }
        }

        private string GetTemperatureText()
        {
            if (!this.model.Connected)
            {
                return "--";
            }
            InputMeasurement inputMeasurement = this.model.GetLatestInputMeasurement(this.monitoredInputKey);
            // No measurement yet for the monitored key shows "--" rather than throwing.
            if (inputMeasurement == null)
            {
                return "--";
            }
            Temperature temperature;
            switch (inputMeasurement.PreferredUnits)
            {
                case TemperatureUnits.Kelvin:
                    temperature = Temperature.Kelvin(inputMeasurement.TemperatureInPreferredUnits);
                    break;
                case TemperatureUnits.Celcius:
                    temperature = Temperature.Celsius(inputMeasurement.TemperatureInPreferredUnits);
                    break;
                default:
                    // Units other than Kelvin and Celsius throw here. Refresh's general catch
                    // reports the error, and the headline keeps its previous value.
                    throw new System.ArgumentOutOfRangeException();
            }
            string temperatureText = TemperatureReadingHelper.GenerateTemperatureText(temperature, inputMeasurement.Status);
            // With temperature text "4.215", a units description "K" and channel "A", the headline
            // reads "4.215 K <A>". A non-Valid status replaces the number with its description.
            return $"{temperatureText} {inputMeasurement.PreferredUnits.GetDescription()} <{this.monitoredInputChannel}>";
        }

        private void UpdateState()
        {
            if (!this.model.Connected)
            {
                this.monitorPaneTemplate.Status = "Not connected";
                return;
            }
            // While connected, the status text is the description of the driver's ControlState.
            this.monitorPaneTemplate.Status = this.model.ControlState.GetDescription();
        }

        private void UpdateInputMonitors()
        {
            // The setpoint is refreshed alongside the rows because it is shown in the same pane
            // and has no other trigger.
            this.RaisePropertyChanged("SetPointTemperature");
            foreach (InputMonitor inputMonitor in this.InputMonitors)
            {
                inputMonitor.Refresh();
            }
        }

        private void ReportCommunicationsError(InstrumentCommunicationException ex)
        {
            // The driver is marked disconnected before the fault is set, logged and shown, so
            // later ticks see Connected as false.
            this.model.Connected = false;
            string error =
                $"Communications error for {this.model.DriverName} ({this.model.Name}). The device will be disconnected. Full error message is: {ex.Message}";
            this.monitorPaneTemplate.SetFault(error);
            this.monitorPaneTemplate.LogError(error, Category.Exception);
            string title = $"Error in {this.model.DriverName}";
            this.monitorPaneTemplate.ShowErrorDialog(title, error, MessageBoxImage.Warning, "", null);
        }

        private void TurnOffAllOutputs()
        {
            this.model.TurnOffAllHeaters();
        }

        private void ShowChangeParametersDialog()
        {
            try
            {
                var viewModel =
                    new Change336ControlParametersDialogViewModel(this.model.SetPointTemperature,
                        this.model.MaximumSetpointInPreferredUnits, this.model.MinimumSetpointInPreferredUnits);
                // The dialog is modal and owned by the template's window, so the template's Owner
                // has to be a Window or the cast throws.
                var view = new Change336ControlParametersDialog(viewModel) {Owner = (Window)this.monitorPaneTemplate.Owner};
                bool? dialogResult = view.ShowDialog();
                // Only an explicit OK result starts the move to the new setpoint. Cancel gives
                // false, and closing the window can give null.
                if (dialogResult != null && (bool) dialogResult)
                {
                    Temperature setPointTemperature = viewModel.SetPointTemperature;
                    // StartGoToTemperature only begins the change. The displayed setpoint follows
                    // on later refreshes through DestinationSetpointInPreferredUnits.
                    this.model.StartGoToTemperature(setPointTemperature);
                }
            }
            catch (System.Exception exception)
            {
                // Unlike refresh-time errors, any failure here both reports and disconnects.
                this.monitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(exception, "336 monitor pane error updating control parameters");
            }
        }

        private void ConfigureMonitor()
        {
            Ls336Settings settings = (Ls336Settings)this.model.Settings;
            // The rows are cleared first, so a settings change rebuilds the list from scratch
            // instead of appending to it.
            this.InputMonitors.Clear();
            switch (this.model.ControlType)
            {
                case ControlType.OneLoop:
                {
                    // First() throws if there are no loops. The single loop supplies both the only
                    // row and the headline reading.
                    KeyValuePair<string, Loop> primaryLoop = settings.Loops.First();
                    this.AddInputMonitor(primaryLoop.Value.Input, primaryLoop.Value.Output, primaryLoop.Key);
                    this.monitoredInputKey = primaryLoop.Key;
                    this.monitoredInputChannel = primaryLoop.Value.Input.Channel;
                    break;
                 }
                case ControlType.OneLoopWithDedicatedSampleSensor:
                {
                    KeyValuePair<string, Loop> primaryLoop = settings.Loops.First();
                    // The sample sensor is the first stand-alone input. Its row gets a null
                    // output, so that row cannot open the control dialog.
                    KeyValuePair<string, Input> sampleInput = settings.Inputs.First();
                    this.AddInputMonitor(primaryLoop.Value.Input, primaryLoop.Value.Output, primaryLoop.Key);
                    this.AddInputMonitor(sampleInput.Value, null, sampleInput.Key);
                    // In this mode the headline shows the sample sensor, not the controlled loop.
                    this.monitoredInputKey = sampleInput.Key;
                    this.monitoredInputChannel = sampleInput.Value.Channel;
                    break;
                }
                case ControlType.TwoLoop:
                {
                    foreach (KeyValuePair<string, Loop> loop in settings.Loops)
                    {
                        this.AddInputMonitor(loop.Value.Input, loop.Value.Output, loop.Key);
                    }
                    // Every loop gets a row, and the headline follows the loop named by
                    // SampleLoop. The indexer on the next line throws if that name is not among
                    // the loops.
                    this.monitoredInputKey = settings.SampleLoop;
                    this.monitoredInputChannel = settings.Loops[settings.SampleLoop].Input.Channel;
                    break;
                }
                default:
                    // Any other control type throws. When this runs from the constructor, the
                    // exception is not caught here.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void AddInputMonitor(IInput input, IOutput output, string inputKey)
        {
            // Each row gets its own view model, sharing the driver and template with this pane.
            this.InputMonitors.Add(new InputMonitor(new InputMonitorViewModel(this.monitorPaneTemplate, this.model, input, output, inputKey )));
        }

        private void SetNotConnectedValues()
        {
            // Writes the template's headline and status directly, then lets each row fall back to
            // its disconnected text.
            this.monitorPaneTemplate.Value = "--";
            this.monitorPaneTemplate.Status = "Not connected";
            foreach (InputMonitor monitor in this.InputMonitors)
            {
                monitor.SetNotConnectedValues();
            }
        }

        private void Model_ConnectionComplete(object sender, System.EventArgs e)
        {
            // ConfigureMonitor changes a UI-bound ObservableCollection and creates UserControls,
            // so it runs synchronously on the dispatcher thread.
            this.dispatcher.Invoke(this.ConfigureMonitor);
            this.TurnOffAllOutputsCommand.RaiseCanExecuteChanged();
            this.ChangeControlParametersCommand.RaiseCanExecuteChanged();
            this.IsControlParametersButtonVisible = true;
            // The timer starts last, once the rows and monitored key exist, so the first tick has
            // something to refresh.
            this.timer.Start();
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            // A tick that arrives while a previous Refresh is still running is dropped.
            if (this.inRefreshCycle)
            {
                return;
            }
            // Ticks that arrive after the template's timer has been stopped are ignored.
            if (!this.monitorPaneTemplate.RefreshTimer.IsEnabled)
            {
                return;
            }
            this.Refresh();
        }

        /// <summary>
        /// Stops the timer and detaches the handlers so a closed pane stops refreshing and reacting
        /// to the driver. The driver offers no way to unregister the disconnect callback.
        /// </summary>
        private void MonitorPaneTemplate_OnTemplateClosing(object sender, System.EventArgs e)
        {
            this.timer.Stop();
            this.model.ConnectionComplete -= this.Model_ConnectionComplete;
            this.monitorPaneTemplate.TemplateClosing -= this.MonitorPaneTemplate_OnTemplateClosing;
            this.monitorPaneTemplate.RefreshTimer.Tick -= this.Timer_Tick;
            this.model.PropertyChanged -= this.Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Only a Settings change rebuilds the rows. Other property values are picked
                    // up by the periodic refresh.
                    case "Settings":
                        this.dispatcher.Invoke(() => this.ConfigureMonitor());
                        break;
                }
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "M81 measure monitor pane error when processing model property changed");
            }
        }

        private void Model_DisconnectCallback()
        {
            // Polling stops first. The loop then waits in 50 ms steps for any running Refresh, so
            // that a late refresh cannot overwrite the not-connected values. This blocks the
            // calling thread while it waits.
            this.monitorPaneTemplate.RefreshTimer.Stop();
            while (this.inRefreshCycle)
            {
                Thread.Sleep(50);
            }
            this.SetNotConnectedValues();
            this.TurnOffAllOutputsCommand.RaiseCanExecuteChanged();
            this.ChangeControlParametersCommand.RaiseCanExecuteChanged();
            this.IsControlParametersButtonVisible = false;
            // A null property name tells bindings that every property changed. This re-reads
            // ControlEnabled, IsAllOffButtonVisible and SetPointTemperature together.
            this.RaisePropertyChanged(null);
            // Clearing the fault last removes any fault a communication error set before this
            // disconnect.
            this.monitorPaneTemplate.ClearFault();
        }

        private string GenerateSetPointTemperature()
        {
            try
            {
                if (!this.model.Connected)
                {
                    return "--";
                }
                // The setpoint is shown only while control is not Off. It is built from the
                // destination setpoint in the driver's preferred units.
                return this.model.ControlState == TemperatureControlState.Off
                    ? "--"
                    : Temperature.Create(this.model.DestinationSetpointInPreferredUnits, this.model.PreferredUnits).ToString();
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane error updating setpoint temperature");
                return "--";
            }
        }
    }
}
