/*
 * Full-power exception that adds the loop key, output channel and temperature to
 * TemperatureControlException. Only the four-argument constructor fills these properties; the
 * others leave them null or zero.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class HeaterFullPowerException : TemperatureControlException
    {
        public HeaterFullPowerException(string message) : base(message)
        {
        }

        public HeaterFullPowerException(string message, string key, string channel, double temperature) : base(message)
        {
            this.Key = key;
            this.Channel = channel;
            this.Temperature = temperature;
        }

        public HeaterFullPowerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes straight to the base, so Key, Channel and Temperature are not restored from the
        /// SerializationInfo and come back null or zero.
        /// </summary>
        protected HeaterFullPowerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Key { get; }

        public string Channel { get; }

        public double Temperature { get; }
    }
}
