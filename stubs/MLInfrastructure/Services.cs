// Stand-in for the maker's service interfaces (PrisaDex.MLInfrastructure.Interfaces and friends):
// waiter, dispatcher, logger facade, data types, model base, events, Prism helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure.Enums;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace PrisaDex.MLInfrastructure.Interfaces
{
    public interface IWaiter
    {
        void WaitUntil(Func<bool> condition, CancellationToken cancellationToken);

        void WaitUntilWaitTimeElapsed(double seconds, CancellationToken cancellationToken, IProgress<double> progress);
    }

    /// <summary>Blocks the calling thread, polling the condition.</summary>
    public class Waiter : IWaiter
    {
        public void WaitUntil(Func<bool> condition, CancellationToken cancellationToken)
        {
            while (!condition())
            {
                cancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(10);
            }
        }

        public void WaitUntilWaitTimeElapsed(double seconds, CancellationToken cancellationToken, IProgress<double> progress)
        {
            cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(seconds));
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(seconds);
        }
    }

    public interface IDispatcherService
    {
        void Invoke(Action action);
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace PrisaDex.MLInfrastructure.Types
{
    public enum DataType
    {
        Boolean,
        Integer,
        Double,
        String,
        Temperature
    }
}

namespace PrisaDex.MLInfrastructure.Models
{
    /// <summary>A bindable model whose Validate result is published as its errors.</summary>
    [DataContract(Namespace = "")]
    public abstract class ModelBase : Prism.Mvvm.BindableBase, INotifyDataErrorInfo
    {
        private ValidationResult validationResult = new ValidationResult();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => !validationResult.IsValid;

        public IEnumerable GetErrors(string propertyName) =>
            validationResult.Errors.Where(error => string.IsNullOrEmpty(propertyName) || error.PropertyName == propertyName).Select(error => error.ErrorMessage);

        public void ValidateModel()
        {
            var names = validationResult.Errors.Select(error => error.PropertyName);
            validationResult = Validate() ?? new ValidationResult();
            foreach (var name in names.Concat(validationResult.Errors.Select(error => error.PropertyName)).Distinct().ToList())
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(name));
            }
            RaisePropertyChanged(nameof(HasErrors));
        }

        protected virtual ValidationResult Validate() => new ValidationResult();
    }
}

namespace PrisaDex.MLInfrastructure.Events
{
    /// <summary>Published when the system's configuration files change.</summary>
    public class SystemConfigurationChangedEvent : PubSubEvent
    {
    }
}

namespace PrisaDex.MLInfrastructure.PrismExtensions
{
    public static class NavigationUtility
    {
        public static void Callback(NavigationResult result)
        {
        }
    }

    public static class ContainerProviderExtensions
    {
        /// <summary>A child container that also resolves what its parent holds.</summary>
        public static IContainerExtension CreateChild(this IContainerProvider container) => ((UnityContainerExtension) container).CreateChild();
    }
}
