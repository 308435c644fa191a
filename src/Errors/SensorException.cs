/*
 * Temperature control exception that records the key, channel and status of a failed sensor.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Marked Serializable; deserialization goes through the protected constructor.
    /// </summary>
    [Serializable]
    public class SensorException : TemperatureControlException
    {
        public SensorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets Key, Channel and TemperatureSensorStatus; with the others
        /// they stay null or default.
        /// </summary>
        public SensorException(string message, string key, string channel, TemperatureSensorStatus temperatureSensorStatus)
            : base(message)
        {
            this.Key = key;
            this.Channel = channel;
            this.TemperatureSensorStatus = temperatureSensorStatus;
        }

        public SensorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes the serialized state to the base and leaves the three properties at their
        /// defaults.
        /// </summary>
        protected SensorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Key { get; }

        public string Channel { get; }

        public TemperatureSensorStatus TemperatureSensorStatus { get; }
    }
}
