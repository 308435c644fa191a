/*
 * Holds one setpoint-offset band, a single Offset on top of the base domain fields, serialized
 * with no namespace. Equality checks the base fields and the offset within a tolerance, the hash
 * comes from the base alone, and Copy returns a memberwise clone.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class SetpointOffsetDomain : Domain, IEquatable<SetpointOffsetDomain>
    {
        #region Public Properties

        [DataMember]
        public double Offset { get; set; }
        #endregion

        #region Public Methods and Operators

        public bool Equals(SetpointOffsetDomain other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Offset goes through MathHelper.AreEqual with 5 as the last argument, not exact
            // equality.
            return base.Equals(other) && MathHelper.AreEqual(this.Offset, other.Offset, 5);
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

            // The runtime type must match exactly before fields are compared.
            return obj.GetType() == this.GetType() && this.Equals((SetpointOffsetDomain)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Methods

        public SetpointOffsetDomain Copy()
        {
            return (SetpointOffsetDomain)this.MemberwiseClone();
        }
        #endregion
    }
}
