/*
 * Validates the setpoint of the 336 control parameters dialog: it must be given and must lie
 * within the inclusive range passed to the constructor, whose bounds also form the error message.
 */
using FluentValidation;
using PrisaDex.MLInfrastructure;
using PrisaDex.ViewModels;

namespace PrisaDex
{
    public class Change336ControlParametersDialogViewModelValidator : FluentValidator<Change336ControlParametersDialogViewModel>
    {
        public Change336ControlParametersDialogViewModelValidator(double maximumTemperatureValue, double minimumTemperatureValue)
        {
            RuleFor(vm => vm.SetPointTemperature)
                .NotEmpty()
                .WithMessage("Setpoint is a required value");

            // This rule runs only for a non-null SetPointTemperature, so a missing object reports
            // only the required message, while an object holding no value fails here.
            RuleFor(vm => vm.SetPointTemperature)
                .Must(t => t.Value.HasValue && t.Value.Value >= minimumTemperatureValue && t.Value.Value <= maximumTemperatureValue)
                    .When(vm => vm.SetPointTemperature != null)
                .WithMessage($"{minimumTemperatureValue} <= setpoint <= {maximumTemperatureValue}");
        }
    }
}
