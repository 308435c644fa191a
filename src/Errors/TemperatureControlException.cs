/*
 * Base exception type for temperature control errors; both SensorException and
 * UnexpectedHeaterOffException derive from it.
 */
namespace PrisaDex.Errors
{
    using System;
    using System.Runtime.Serialization;

    public class TemperatureControlException : Exception
    {
        public TemperatureControlException(string message)
            : base(message)
        {
        }

        public TemperatureControlException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor used when an instance is rebuilt from serialized data.
        /// </summary>
        protected TemperatureControlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
