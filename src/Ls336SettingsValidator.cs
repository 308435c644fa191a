/*
 * Validates that the configuration chosen in the settings exists as a .json file in the product's
 * pre-installed configurations directory. An empty selection and the default selection pass
 * without a file check.
 */
using System.IO;
using FluentValidation;
using PrisaDex.MCSPlatform.Interfaces;
using Prism.Ioc;

namespace PrisaDex
{
    public class Ls336SettingsValidator : AbstractValidator<Ls336Settings>
    {
        private const string ConfigurationFileExtension = "json";
        private readonly IProduct product;

        public Ls336SettingsValidator()
        {
            // The product is resolved from the Prism container during construction, so the
            // container must be set up before this validator is created.
            product = ContainerLocator.Container.Resolve<IProduct>();
            BuildRules();
        }

        private void BuildRules()
        {
            RuleFor(s => s.SelectedConfiguration)
                .Must(ConfigurationFileExists)
                .WithMessage("The selected configuration must be available.");
        }

        private bool ConfigurationFileExists(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return true;
            }

            if (fileName == Ls336Settings.DefaultSelectedConfiguration)
            {
                return true;
            }

            return File.Exists(GetFilePath(fileName));
        }

        private string GetFilePath(string fileName)
        {
            // For example, a selection named Fast is looked up as Fast.json in that directory.
            return Path.Combine(
                product.PreInstalledTemperaturePlatformConfigurationsDirectory,
                $"{fileName}.{ConfigurationFileExtension}");
        }
    }
}
