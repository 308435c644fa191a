/*
 * Waits asynchronously until the temperature lies between a minimum and maximum in preferred
 * units, reporting progress and accepting a cancellation token, and yields a double.
 */
namespace PrisaDex
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IWaitForTemperatureTaskService
    {
        #region Public Methods and Operators

        Task<double> WaitUntilTemperatureFallsWithinRangeAsync(
            double minTemperatureInPreferredUnits,
            double maxTemperatureInPreferredUnits,
            IProgress<ProgressEventArgs> progress,
            CancellationToken cancellationToken);
        #endregion
    }
}
