/*
 * Temperature control exception for a heater output that was found off while its loop was
 * controlling. It records the loop key, output channel, temperature and shutdown temperature.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Marked Serializable; deserialization goes through the protected constructor.
    /// </summary>
    [Serializable]
    public class UnexpectedHeaterOffException : TemperatureControlException
    {
        public UnexpectedHeaterOffException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets the four properties; the other constructors leave them null
        /// or zero.
        /// </summary>
        public UnexpectedHeaterOffException(string message, string key, string channel, double temperatureInPreferredUnits, double shutdownTemperatureInPreferredUnits)
            : base(message)
        {
            this.Key = key;
            this.Channel = channel;
            this.TemperatureInPreferredUnits = temperatureInPreferredUnits;
            this.ShutdownTemperatureInPreferredUnits = shutdownTemperatureInPreferredUnits;
        }

        public UnexpectedHeaterOffException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds from serialized state through the base and leaves the four properties at their
        /// defaults.
        /// </summary>
        protected UnexpectedHeaterOffException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Key { get; }

        public string Channel { get; }

        public double TemperatureInPreferredUnits { get; }

        public double ShutdownTemperatureInPreferredUnits { get; }
    }
}
