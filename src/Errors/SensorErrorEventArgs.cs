/*
 * Describes a failed sensor by key, channel and status, and turns that description into a
 * SensorException with a readable message.
 */
namespace PrisaDex.Errors
{
    using System;

    using PrisaDex.MLInfrastructure;

    public class SensorErrorEventArgs : EventArgs
    {
        public SensorErrorEventArgs(string key, string channel, TemperatureSensorStatus temperatureSensorStatus)
        {
            this.Key = key;
            this.Channel = channel;
            this.TemperatureSensorStatus = temperatureSensorStatus;
        }

        public string Key { get; }

        public string Channel { get; }

        public TemperatureSensorStatus TemperatureSensorStatus { get; }

        public SensorException GetException()
        {
            // The message embeds the key, the channel and the status text that GetDescription
            // returns.
            string message = $"Sensor of the '{this.Key}' (input {this.Channel}) failed ({this.TemperatureSensorStatus.GetDescription()}).";

            return new SensorException(message, this.Key, this.Channel, this.TemperatureSensorStatus);
        }
    }
}
