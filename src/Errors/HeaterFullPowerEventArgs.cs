/*
 * Carries the loop key, output channel, SI temperature and configured full-power limit to
 * subscribers. GetException builds a HeaterFullPowerException from them.
 */
namespace PrisaDex.Errors
{
    using System;

    public class HeaterFullPowerEventArgs : EventArgs
    {
        public HeaterFullPowerEventArgs(string key, string channel, double temperature, TimeSpan fullPowerDuration)
        {
            this.Key = key;
            this.Channel = channel;
            this.Temperature = temperature;
            this.FullPowerDuration = fullPowerDuration;
        }

        public string Key { get; }

        public string Channel { get; }

        public double Temperature { get; }

        public TimeSpan FullPowerDuration { get; }

        public HeaterFullPowerException GetException()
        {
            string message =
                $"'{this.Key}' heater (output {this.Channel}) had been held at 100% for {this.FullPowerDuration.TotalSeconds:F0} seconds.";
            // FullPowerDuration appears only in the message text; the exception keeps the key,
            // channel and temperature as properties.
            return new HeaterFullPowerException(message, this.Key, this.Channel, this.Temperature);
        }
    }
}
