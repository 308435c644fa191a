/*
 * Describes one heater output for the simulator as a data contract with four serialized values,
 * and gives it value semantics: Copy makes a field-by-field duplicate and the equality and hash
 * members compare all four values.
 */
using System;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    [DataContract(Namespace = "")]
    public class HeaterOutput : IEquatable<HeaterOutput>
    {
        [DataMember]
        public int Percent { get; set; }

        [DataMember]
        public HeaterStatus HeaterStatus { get; set; }

        [DataMember]
        public int SecondsToAbruptlyTurnOffHeater { get; set; }

        [DataMember]
        public int SecondsToHeaterError { get; set; }

        /// <summary>
        /// MemberwiseClone copies the four property values, so changing the copy's Percent or
        /// timings leaves the original as it was.
        /// </summary>
        public HeaterOutput Copy()
        {
            return (HeaterOutput) MemberwiseClone();
        }

        public bool Equals(HeaterOutput other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Percent == other.Percent && HeaterStatus == other.HeaterStatus && SecondsToAbruptlyTurnOffHeater == other.SecondsToAbruptlyTurnOffHeater
                   && SecondsToHeaterError == other.SecondsToHeaterError;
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
            // The exact-type check keeps an instance of a derived type from equalling a base
            // instance.
            return obj.GetType() == GetType() && Equals((HeaterOutput) obj);
        }

        public override int GetHashCode()
        {
            // Folds the four values with multiplier 397, wrapping on overflow; e.g. Percent 1 with
            // the other three values at 0 gives 1*397*397*397 = 62570773.
            unchecked
            {
                var hashCode = Percent;
                hashCode = (hashCode * 397) ^ (int) HeaterStatus;
                hashCode = (hashCode * 397) ^ SecondsToAbruptlyTurnOffHeater;
                hashCode = (hashCode * 397) ^ SecondsToHeaterError;
                return hashCode;
            }
        }
    }
}
