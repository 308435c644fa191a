/*
 * Holds one ramp-rate band: a base rate in degrees per minute plus multipliers for normal and fast
 * ramp modes, serialized as a data contract with no namespace. Equality checks the base Domain
 * fields and the three numbers within a tolerance. After deserializing, the fast multiplier is
 * raised to at least the normal one.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class RampRateDomain : Domain, IEquatable<RampRateDomain>
    {
        #region Public Properties

        [DataMember]
        public double DegreesPerMinute { get; set; }

        [DataMember]
        public double RampRateMultiplier { get; set; }

        [DataMember]
        public double FastModeRampRateMultiplier { get; set; }
        
        #endregion

        #region Public Methods and Operators

        public RampRateDomain Copy()
        {
            // MemberwiseClone gives a shallow copy, and every field declared here is a double, so
            // the copy's rates can change without touching the original.
            return (RampRateDomain)this.MemberwiseClone();
        }

        public bool Equals(RampRateDomain other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Each number goes through MathHelper.AreEqual with 5 as the last argument rather than
            // exact equality.
            return base.Equals(other) && MathHelper.AreEqual(this.DegreesPerMinute, other.DegreesPerMinute, 5) && MathHelper.AreEqual(this.RampRateMultiplier, other.RampRateMultiplier, 5) && MathHelper.AreEqual(this.FastModeRampRateMultiplier, other.FastModeRampRateMultiplier, 5);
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

            // The runtime types must match exactly, so a subclass instance never equals a plain
            // RampRateDomain here.
            return obj.GetType() == GetType() && this.Equals((RampRateDomain)obj);
        }

        public override int GetHashCode()
        {
            // Delegates to the base type; none of the three rates declared here feed into the
            // hash.
            return base.GetHashCode();
        }

        #endregion

        #region Methods

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // Keeps fast mode at least as fast as normal: multipliers read in as 2 (normal) and
            // 1.5 (fast) end up as 2 and 2.
            if (this.FastModeRampRateMultiplier < this.RampRateMultiplier)
            {
                this.FastModeRampRateMultiplier = this.RampRateMultiplier;
            }
        }

        #endregion
    }
}
