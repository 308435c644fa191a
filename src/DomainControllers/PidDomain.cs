namespace PrisaDex.DomainControllers
{
    using System;
    using System.Runtime.Serialization;

    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;

    [DataContract(Namespace = "")]
    public class PidDomain : Domain, IEquatable<PidDomain>
    {
        [DataMember]
        public double P { get; set; }

        [DataMember]
        public double I { get; set; }

        [DataMember]
        public double D { get; set; }

        public PidDomain Copy()
        {
            // MemberwiseClone gives a new object; the three double gains are copied by value.
            return (PidDomain)this.MemberwiseClone();
        }

        public bool Equals(PidDomain other)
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
            return base.Equals(other)
                   && MathHelper.AreEqual(this.P, other.P, precisionDigits) 
                   && MathHelper.AreEqual(this.I, other.I, precisionDigits) 
                   && MathHelper.AreEqual(this.D, other.D, precisionDigits);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Requires an exact type match, so an instance of a derived type never equals a
            // PidDomain.
            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((PidDomain)obj);
        }

        public override int GetHashCode()
        {
            // Uses the base hash only; this is consistent because equal PidDomains must also be
            // equal as base domains.
            return base.GetHashCode();
        }
    }
}
