namespace PrisaDex.MonitorPane
{
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.Enums;
    using Ls336HeaterRange = PrisaDex.PrisaDex336.HeaterRange;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using Prism.Commands;
    using Prism.Mvvm;

    /// <summary>
    /// One row of the monitor pane for a single input. Values are recomputed from the driver on
    /// each read, so Refresh only has to raise change notifications.
    /// </summary>
    public class InputMonitorViewModel : BindableBase
    {
        private readonly object owner;
        private readonly ILs336Driver model;
        private readonly IInput input;
        private readonly IOutput output;
        private readonly string inputKey;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private string inputHeader;

        public InputMonitorViewModel(IMonitorPaneTemplate monitorPaneTemplate, ILs336Driver model, IInput input, IOutput output, string inputKey)
        {
            owner = monitorPaneTemplate.Owner;
            this.monitorPaneTemplate = monitorPaneTemplate;
            this.model = model;
            this.input = input;
            this.output = output;
            this.inputKey = inputKey;
            this.ChangeControlParametersCommand = 
                new DelegateCommand(this.ShowChangeControlParametersDialog, this.CanShowChangeControlParametersDialog);
        }

        public DelegateCommand ChangeControlParametersCommand { get; }

        /// <summary>
        /// Once a non-empty header is built it is cached, so later renames of the input are not
        /// picked up.
        /// </summary>
        public string InputHeader => this.GenerateHeader();
        
        public string TemperatureValue => this.GenerateTemperatureValue();

        /// <summary>
        /// Set as a side effect of reading TemperatureValue, so it is only current after that
        /// property has been read.
        /// </summary>
        public bool HasValidTemperatureReading { get; private set; }

        public string TemperatureUnits => this.GenerateTemperatureUnits();

        public bool HasAssociatedOutput => output != null;

        public string HeaterOutput => this.GenerateHeaterOutput();

        public string HeaterRange => this.GenerateHeaterRange();

        /// <summary>
        /// Looks the key up among the loops first and falls back to the stand-alone inputs, because
        /// a monitored key may name either.
        /// </summary>
        private Input ActualInput => 
            this.model.Loops.TryGetValue(this.inputKey, out Loop loop) ? loop.Input : this.model.Inputs[this.inputKey];

        /// <summary>
        /// Property names here must match the public property names exactly, or the binding will
        /// not update.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("InputHeader");
            RaisePropertyChanged("TemperatureValue");
            RaisePropertyChanged("TemperatureUnits");
            RaisePropertyChanged("HasAssociatedOutput");
            RaisePropertyChanged("HeaterOutput");
            RaisePropertyChanged("HeaterRange");
        }
        /// <summary>
        /// Every generator returns "--" or empty while disconnected, so a plain refresh is enough
        /// to show the disconnected state.
        /// </summary>
        public void SetNotConnectedValues()
        {
            this.Refresh();
        }
        private void ShowChangeControlParametersDialog()
        {
#if WINDOWS
            try
            {
                var viewModel = new ViewModels.Change336ControlParametersDialogViewModel(this.model.SetPointTemperature,
                    this.model.MaximumSetpointInPreferredUnits, this.model.MinimumSetpointInPreferredUnits);
                var view = new Views.Change336ControlParametersDialog(viewModel) {Owner = (System.Windows.Window)owner};
                if (view.ShowDialog() == true)
                {
                    this.model.StartGoToTemperature(viewModel.SetPointTemperature);
                }
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationExceptionAndDisconnect(exception, "336 monitor pane error updating control parameters");
            }
#endif
        }
        private bool CanShowChangeControlParametersDialog()
        {
            // Inputs without an output, such as a dedicated sample sensor, cannot be controlled.
            return this.HasAssociatedOutput && this.model.Connected;
        }
        private string GenerateHeader()
        {
            // While disconnected the header stays empty and is rebuilt on a later read.
            if (string.IsNullOrEmpty(this.inputHeader))
            {
                this.inputHeader = !this.model.Connected ? string.Empty : $"{this.input.Channel}: {this.input.InputName}";
            }
            return this.inputHeader;
        }

        private string GenerateTemperatureValue()
        {
            try
            {
                if (!this.model.Connected)
                {
                    return "--";
                }
                InputMeasurement measurement = this.model.GetLatestInputMeasurement(this.inputKey);
                Temperature temperature;
                // Only Kelvin and Celsius are handled. Any other unit throws, and the catch below
                // reports it and shows "--".
                switch (measurement.PreferredUnits)
                {
                    case PrisaDex.MLInfrastructure.Enums.TemperatureUnits.Kelvin:
                        temperature = Temperature.Kelvin(measurement.TemperatureInPreferredUnits);
                        break;
                    case PrisaDex.MLInfrastructure.Enums.TemperatureUnits.Celcius:
                        temperature = Temperature.Celsius(measurement.TemperatureInPreferredUnits);
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
                // A measurement that is not Valid still produces text, which is the status
                // description.
                this.HasValidTemperatureReading = measurement.Status == TemperatureSensorStatus.Valid;
                return TemperatureReadingHelper.GenerateTemperatureText(temperature, measurement.Status);
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane error updating temperature value");
                return "--";
            }
        }

        private string GenerateTemperatureUnits()
        {
            try
            {
                // Units come from the input's configuration, not from the latest measurement.
                return this.model.Connected ? this.ActualInput.PreferredUnits.GetDescription() : string.Empty;
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane error updating temperature units");
                return "--";
            }
        }

        private string GenerateHeaterOutput()
        {
            try
            {
                if (!this.model.Connected || !this.HasAssociatedOutput)
                {
                    return "--";
                }
                // The output is read from the instrument here and read again in
                // GenerateHeaterRange, once per property per refresh.
                HeaterOutput output = this.model.ReadHeaterOutput(this.output.Channel);
                return $"{output.OutputPercent:F1}%";
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane error updating heater output");
                return "--";
            }
        }

        private string GenerateHeaterRange()
        {
            try
            {
                if (!this.model.Connected || !this.HasAssociatedOutput)
                {
                    return "--";
                }
                HeaterOutput output = this.model.ReadHeaterOutput(this.output.Channel);
                // The raw range value is cast to the LS336 enum. Values outside
                // Off/Low/Medium/High fall to the default and show "--".
                Ls336HeaterRange heaterRange = (Ls336HeaterRange) output.HeaterRange;
                switch (heaterRange)
                {
                    case Ls336HeaterRange.Off:
                        return "OFF";
                    case Ls336HeaterRange.Low:
                        return "LOW";
                    case Ls336HeaterRange.Medium:
                        return "MED";
                    case Ls336HeaterRange.High:
                        return "HIGH";
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            catch (System.Exception exception)
            {
                this.monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "336 monitor pane error updating heater range");
                return "--";
            }
        }
    }
}
