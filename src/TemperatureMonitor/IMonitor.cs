/*
 * Disposable monitor of the temperature controller that runs at a fixed interval: Start and Stop
 * control it, and events fire before and after each measurement update.
 */
using System;
using System.IO;

namespace PrisaDex.TemperatureMonitor
{
    public interface IMonitor : IDisposable
    {
        event EventHandler<TemperatureControllerMeasurementEventArgs> TemperatureMeasurementsUpdating;
        event EventHandler<TemperatureControllerMeasurementEventArgs> TemperatureMeasurementsUpdated;
        /// <summary>
        /// Errors found during monitoring are reported through this event rather than thrown to the
        /// caller.
        /// </summary>
        event ErrorEventHandler ErrorDetectedWhileMonitoring;
        int MonitorIntervalMilliseconds { get; }
        Func<string, InputReading, double> ExternalDriftCalculator { get; set; }
        void Start();
        void Stop();
        /// <summary>
        /// The latest input and output measurements are looked up by string key.
        /// </summary>
        InputMeasurement GetLatestInputMeasurement(string key);
        OutputMeasurement GetLatestOutputMeasurement(string key);
    }
}
