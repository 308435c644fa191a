/*
 * Configuration of one temperature input channel, serialized with DataContractSerializer, with
 * shallow copying and value equality over every data member. Equals compares ShutdownTemperature
 * through MathHelper.AreEqual, while GetHashCode hashes its exact value. Any member added must be
 * added to Equals and GetHashCode together.
 */
using System;
using System.Runtime.Serialization;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    /// <summary>
    /// The empty namespace keeps element names unqualified in the XML; renaming a DataMember
    /// property changes its element name, so values stored under the old name are no longer read
    /// back.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Input : IInput, IEquatable<Input>
    {
        [DataMember]
        public bool IsSampleSpaceInput { get; set; }

        [DataMember]
        public TemperatureUnits PreferredUnits { get; set; }

        [DataMember]
        public string SensorType { get; set; }

        [DataMember]
        public string Channel { get; set; }

        [DataMember]
        public string InputName { get; set; }

        [DataMember]
        public int CurveNumber { get; set; }

        [DataMember]
        public bool AutoRange { get; set; }

        [DataMember]
        public int ManualRange { get; set; }

        [DataMember]
        public bool Compensation { get; set; }

        [DataMember]
        public bool Filter { get; set; }

        [DataMember]
        public int FilterPoints { get; set; }

        [DataMember]
        public int FilterWindow { get; set; }

        [DataMember]
        public double ShutdownTemperature { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy; every member is a value type or a string, so the
        /// copy shares no mutable state with the source.
        /// </summary>
        public Input Copy()
        {
            return (Input) MemberwiseClone();
        }

        public bool Equals(Input other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsSampleSpaceInput == other.IsSampleSpaceInput
                && PreferredUnits == other.PreferredUnits
                && SensorType == other.SensorType
                && Channel == other.Channel
                && InputName == other.InputName
                && CurveNumber == other.CurveNumber
                && AutoRange == other.AutoRange
                && ManualRange == other.ManualRange
                && Compensation == other.Compensation
                && Filter == other.Filter
                && FilterPoints == other.FilterPoints
                && FilterWindow == other.FilterWindow
                && MathHelper.AreEqual(ShutdownTemperature, other.ShutdownTemperature);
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

            // The exact-type check means an instance of a class derived from Input never equals a
            // plain Input through this override.
            return obj.GetType() == GetType() && Equals((Input)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each member is folded in by multiplying by 397 and then XOR-ing; unchecked lets
                // the products wrap around instead of throwing in a checked build.
                var hashCode = (IsSampleSpaceInput ? 1 : 0);
                hashCode = (hashCode * 397) ^ (int)PreferredUnits;
                hashCode = (hashCode * 397) ^ (SensorType != null ? SensorType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Channel != null ? Channel.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InputName != null ? InputName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CurveNumber;
                hashCode = (hashCode * 397) ^ (AutoRange ? 1 : 0);
                hashCode = (hashCode * 397) ^ ManualRange;
                hashCode = (hashCode * 397) ^ (Compensation ? 1 : 0);
                hashCode = (hashCode * 397) ^ (Filter ? 1 : 0);
                hashCode = (hashCode * 397) ^ FilterPoints;
                hashCode = (hashCode * 397) ^ FilterWindow;
                hashCode = (hashCode * 397) ^ ShutdownTemperature.GetHashCode();
                return hashCode;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
        }
    }
}
