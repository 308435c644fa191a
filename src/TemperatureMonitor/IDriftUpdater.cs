/*
 * Updates drift from a whole measurement, with a replaceable external calculator that takes a
 * string key and an InputReading.
 */
using System;

namespace PrisaDex.TemperatureMonitor
{
    public interface IDriftUpdater
    {
        Func<string, InputReading, double> ExternalDriftCalculator { get; set; }
        void UpdateDrift(TemperatureControllerMeasurement temperatureControllerMeasurement);
    }
}
