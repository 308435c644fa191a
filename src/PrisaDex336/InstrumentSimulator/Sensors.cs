/*
 * Maps string keys to Sensor values, serialized as a collection whose items are named Sensor. Copy
 * duplicates each Sensor, Equals compares counts and then each key's Sensor, and GetHashCode
 * combines the same content so equal maps agree.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    [CollectionDataContract(Namespace = "", ItemName = "Sensor")]
    public class Sensors : Dictionary<string, Sensor>
    {
        /// <summary>
        /// Each entry gets its own Sensor through Sensor.Copy, so changing a copied sensor's error
        /// or timing doesn't touch this map.
        /// </summary>
        public Sensors Copy()
        {
            var copy = new Sensors();
            foreach (var item in this)
            {
                copy.Add(item.Key, item.Value.Copy());
            }
            return copy;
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
            if (obj.GetType() != GetType())
            {
                return false;
            }
            var otherSensors = (Sensors) obj;
            if (Count != otherSensors.Count)
            {
                return false;
            }
            foreach (var item in this)
            {
                Sensor value;
                if (!otherSensors.TryGetValue(item.Key, out value))
                {
                    return false;
                }
                if (!value.Equals(item.Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Built from the keys and Sensor values Equals compares, in any order, so maps that are
        /// equal by content hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // Seeding with Count and XOR-ing makes the result independent of enumeration order; an
            // empty map gives 0 and a null value contributes 0.
            var hashCode = Count;
            foreach (var item in this)
            {
                hashCode ^= item.Key.GetHashCode() ^ (item.Value?.GetHashCode() ?? 0);
            }
            return hashCode;
        }
    }
}
