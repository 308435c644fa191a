/*
 * Domain that carries a heater range for normal ramps and another for fast ramps. It is serialized
 * through a data contract with an empty namespace. Equality adds both ranges to the base Domain
 * comparison, and hashing uses the base alone.
 */
namespace PrisaDex.DomainControllers
{
    using System;
    using System.Runtime.Serialization;

    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;

    [DataContract(Namespace = "")]
    public class HeaterRangeDomain : Domain, IEquatable<HeaterRangeDomain>
    {
        [DataMember]
        public int HeaterRange { get; set; }

        [DataMember]
        public int FastModeHeaterRange { get; set; }

        public HeaterRangeDomain Copy()
        {
            // MemberwiseClone returns a new object with the same field values; both ranges are
            // ints and are copied by value.
            return (HeaterRangeDomain)this.MemberwiseClone();
        }

        public bool Equals(HeaterRangeDomain other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            const int precisionDigits = 5;
            // Base equality must hold first; both ints then go through MathHelper.AreEqual with 5
            // precision digits, as PidDomain's values do.
            return base.Equals(other)
                   && MathHelper.AreEqual(this.HeaterRange, other.HeaterRange, precisionDigits)
                   && MathHelper.AreEqual(this.FastModeHeaterRange, other.FastModeHeaterRange, precisionDigits);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Requires an exact type match, so an instance of a derived type never equals a
            // HeaterRangeDomain.
            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((HeaterRangeDomain)obj);
        }

        public override int GetHashCode()
        {
            // Uses the base hash only; this is consistent because Equals also requires base
            // equality.
            return base.GetHashCode();
        }
    }
}
