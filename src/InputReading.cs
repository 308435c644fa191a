/*
 * A timestamped temperature reading together with its sensor status.
 */
using System;

namespace PrisaDex
{
    public class InputReading
    {
        public DateTime Timestamp { get; set; }

        public double TemperatureInPreferredUnits { get; set; }

        public TemperatureSensorStatus Status { get; set; }
    }
}
