/*
 * Describes a simulated sensor's error type and the seconds before that error, as a data contract
 * with both values serialized, plus a field copy and value equality over both values.
 */
using System;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    [DataContract(Namespace = "")]
    public class Sensor : IEquatable<Sensor>
    {
        [DataMember]
        public TemperatureSensorStatus SensorErrorType { get; set; }

        [DataMember]
        public int SecondsToSensorError { get; set; }

        public Sensor Copy()
        {
            return (Sensor) MemberwiseClone();
        }

        public bool Equals(Sensor other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return SensorErrorType == other.SensorErrorType && SecondsToSensorError == other.SecondsToSensorError;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requiring the exact same type keeps a derived instance from equalling a plain
            // Sensor.
            return obj.GetType() == GetType() && Equals((Sensor) obj);
        }

        public override int GetHashCode()
        {
            // Example: an error type whose int value is 2 with 10 seconds gives 2*397 = 794, and
            // 794 XOR 10 = 784.
            unchecked
            {
                return ((int) SensorErrorType * 397) ^ SecondsToSensorError;
            }
        }
    }
}
