/*
 * Describes one heater output as a data-contract object with a channel, heater resistance, heater
 * power, output units and polarity, and gives it value equality.
 */
using System;
using System.Runtime.Serialization;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    [DataContract(Namespace = "")]
    public class Output : IOutput, IEquatable<Output>
    {
        [DataMember]
        public string Channel { get; set; }

        [DataMember]
        public double HeaterResistance { get; set; }

        [DataMember]
        public double HeaterPower { get; set; }

        [DataMember]
        public string OutputUnits { get; set; }

        [DataMember]
        public bool IsBipolar { get; set; }

        public Output Copy()
        {
            // This is a shallow copy. Every member is a string or a value type, so the copy can be
            // changed without touching the source.
            return (Output) MemberwiseClone();
        }

        public bool Equals(Output other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Channel, units and polarity must match exactly. The two doubles are compared through
            // MathHelper.AreEqual with 5 as its extra argument rather than with exact equality.
            return Channel == other.Channel &&
                   MathHelper.AreEqual(HeaterResistance, other.HeaterResistance, 5) &&
                   MathHelper.AreEqual(HeaterPower, other.HeaterPower, 5) &&
                   OutputUnits == other.OutputUnits &&
                   IsBipolar == other.IsBipolar;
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

            // The exact type check means an instance of a derived type never equals this one.
            return obj.GetType() == GetType() && Equals((Output)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397-and-xor chain wrap on overflow instead of
            // throwing. Null strings contribute 0.
            unchecked
            {
                int hashCode = (Channel != null ? Channel.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ HeaterResistance.GetHashCode();
                hashCode = (hashCode*397) ^ HeaterPower.GetHashCode();
                hashCode = (hashCode*397) ^ (OutputUnits != null ? OutputUnits.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ IsBipolar.GetHashCode();
                return hashCode;
            }
        }
    }
}
