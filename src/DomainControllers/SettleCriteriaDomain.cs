/*
 * Holds the settle criteria for one temperature band: wait times, a plus-minus settle band, drift
 * limits for normal and fast mode, and a timeout, serialized with no namespace. It can render
 * itself as one comma-separated row matching HeaderText, compare itself within a tolerance, and
 * copy itself memberwise. After deserializing, the fast-mode drift limit is raised to at least the
 * normal limit.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class SettleCriteriaDomain : Domain, IEquatable<SettleCriteriaDomain>
    {
        #region Public Properties

        [DataMember]
        public double WaitTimeInSeconds { get; set; }

        [DataMember]
        public double FastModeWaitTimeInSeconds { get; set; }

        [DataMember]
        public double PlusMinusSettleBandDegrees { get; set; }

        [DataMember]
        public double DriftPerMinute { get; set; }

        [DataMember]
        public double FastModeDriftPerMinute { get; set; }

        [DataMember]
        public double TimeoutInMinutes { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Column order must stay in step with ToString, which writes the same seven values in the
        /// same positions.
        /// </summary>
        public static string HeaderText => "Upper Bound[K]," + "Wait time[s]," + "Fastmode wait time[s]," + "±Settle band[deg.]," + "Drift[deg./min]," + "Fast mode drift," + "Timeout[min]";

        /// <summary>
        /// Numbers are written with a decimal point whatever the culture, so a comma always
        /// separates columns.
        /// </summary>
        public override string ToString()
        {
            return FormattableString.Invariant(
                $"{this.UpperBoundary},{this.WaitTimeInSeconds},{this.FastModeWaitTimeInSeconds},{this.PlusMinusSettleBandDegrees},{this.DriftPerMinute},{this.FastModeDriftPerMinute},{this.TimeoutInMinutes}");
        }

        public SettleCriteriaDomain Copy()
        {
            // Shallow clone; every field declared here is a double, so the copy is independent.
            return (SettleCriteriaDomain)this.MemberwiseClone();
        }

        public bool Equals(SettleCriteriaDomain other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Unlike the other domain types here, base.Equals is not called; only these seven
            // numbers decide, each compared with tolerance argument 5.
            return MathHelper.AreEqual(this.UpperBoundary, other.UpperBoundary, 5) &&
                   MathHelper.AreEqual(this.WaitTimeInSeconds, other.WaitTimeInSeconds, 5) &&
                   MathHelper.AreEqual(this.FastModeWaitTimeInSeconds, other.FastModeWaitTimeInSeconds, 5) &&
                   MathHelper.AreEqual(this.PlusMinusSettleBandDegrees, other.PlusMinusSettleBandDegrees, 5) &&
                   MathHelper.AreEqual(this.DriftPerMinute, other.DriftPerMinute, 5) &&
                   MathHelper.AreEqual(this.FastModeDriftPerMinute, other.FastModeDriftPerMinute, 5) &&
                   MathHelper.AreEqual(this.TimeoutInMinutes, other.TimeoutInMinutes, 5);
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

            return obj.GetType() == this.GetType() && this.Equals((SettleCriteriaDomain)obj);
        }

        public override int GetHashCode()
        {
            // Delegates to the base type; none of the six numbers declared here feed into the
            // hash.
            return base.GetHashCode();
        }
        #endregion

        #region Methods

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // A drift of 0.1 with a fast drift of 0.05 read in leaves the fast drift at 0.1, so
            // the fast-mode limit is never below the normal one.
            if (this.FastModeDriftPerMinute < this.DriftPerMinute)
            {
                this.FastModeDriftPerMinute = this.DriftPerMinute;
            }
        }

        #endregion
    }
}
