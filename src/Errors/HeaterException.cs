/*
 * Heater fault exception that adds the loop key, output channel and heater status to
 * TemperatureControlException. Only the four-argument constructor fills these properties; the
 * others leave them null or default.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class HeaterException : TemperatureControlException
    {
        public HeaterException(string message)
            : base(message)
        {
        }

        public HeaterException(string message, string key, string channel, HeaterStatus heaterStatus) 
            : base(message)
        {
            this.Key = key;
            this.Channel = channel;
            this.HeaterStatus = heaterStatus;
        }
     
        public HeaterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes straight to the base, so Key, Channel and HeaterStatus are not restored from the
        /// SerializationInfo and come back null or default.
        /// </summary>
        protected HeaterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Key { get; }

        public string Channel { get; }

        public HeaterStatus HeaterStatus { get; }
    }
}
