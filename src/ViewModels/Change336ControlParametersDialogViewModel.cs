/*
 * View model for the dialog that edits a setpoint temperature. The maximum temperature and minimum
 * setpoint given at construction feed a validator. Each change to the setpoint revalidates the
 * model and re-queries the OK command, which stays disabled while errors exist. OK and Cancel set
 * DialogResult to true or false, and the window copies that value through property change
 * notification.
 */
using FluentValidation.Results;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using Prism.Commands;
using System.Runtime.CompilerServices;

namespace PrisaDex.ViewModels
{
    public sealed class Change336ControlParametersDialogViewModel : ModelBase
    {
        #region private fields

        private const string TitleText = "Temperature Control Parameters";
        private readonly Change336ControlParametersDialogViewModelValidator validator;

        private bool? dialogResult;

        private Temperature setPointTemperature;

        #endregion

        #region Constructor

        public Change336ControlParametersDialogViewModel(Temperature setpointTemperature, double maximumTemperatureInPreferredUnits, double minimumSetpointInPreferredUnits)
        {

            this.validator = new Change336ControlParametersDialogViewModelValidator(maximumTemperatureInPreferredUnits, minimumSetpointInPreferredUnits);

            this.SetPointTemperature = setpointTemperature;
            // Validates explicitly because the setter skips validation when SetProperty reports no
            // change, so errors are known before the dialog is shown.
            this.ValidateModel();

            this.OkCommand = new DelegateCommand(Ok, CanOk);
            this.CancelCommand = new DelegateCommand(Cancel);
        }
        #endregion

        #region public propeties
        public DelegateCommand OkCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public string Title => TitleText;

        public Temperature SetPointTemperature 
        { 
            get => this.setPointTemperature;
            set => SetPropertyAndValidateAllProperties(ref this.setPointTemperature, value); 
        }

        public bool? DialogResult
        {
            get => this.dialogResult;
            set => SetProperty(ref this.dialogResult, value);
        }
        #endregion

        #region protected methods
        protected override ValidationResult Validate() => this.validator.Validate(this);
        #endregion

        #region private methods

        private void SetPropertyAndValidateAllProperties<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns early when the value did not change, leaving the errors and the command
            // state as they were.
            if (!SetProperty(ref storage, value, propertyName)) return;

            ValidateModel();

            // The ?. matters during construction, since the setter first runs before OkCommand is
            // created.
            this.OkCommand?.RaiseCanExecuteChanged();
        }

        private void Ok() => DialogResult = true;

        /// <summary>
        /// The button re-queries this after each revalidation, so it tracks the latest errors.
        /// </summary>
        private bool CanOk() => !HasErrors;

        private void Cancel() => DialogResult = false;
        #endregion
    }
}
