/*
 * Maps string keys to int values, serialized as a collection whose items are named HeaterRange,
 * with Copy and Equals working on content.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    [CollectionDataContract(Namespace = "", ItemName = "HeaterRange")]
    public class HeaterRanges : Dictionary<string, int>
    {
        /// <summary>
        /// The values are ints, so adding them to a fresh map gives a copy that is fully separate
        /// from this one.
        /// </summary>
        public HeaterRanges Copy()
        {
            var copy = new HeaterRanges();
            foreach (var item in this)
            {
                copy.Add(item.Key, item.Value);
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
            var otherHeaterRanges = (HeaterRanges) obj;
            // A count mismatch ends early; with equal counts, finding every key with the same int
            // shows the maps hold identical pairs, e.g. {a:1,b:2} equals {b:2,a:1} but not
            // {a:1,b:3}.
            if (Count != otherHeaterRanges.Count)
            {
                return false;
            }
            foreach (var item in this)
            {
                int value;
                if (!otherHeaterRanges.TryGetValue(item.Key, out value))
                {
                    return false;
                }
                if (value != item.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
