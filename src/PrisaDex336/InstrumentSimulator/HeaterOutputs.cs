/*
 * Maps string keys to HeaterOutput values and serializes them as a collection whose items are
 * named HeaterOutput. Copy and Equals work by content rather than by reference, entry by entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    [CollectionDataContract(Namespace = "", ItemName = "HeaterOutput")]
    public class HeaterOutputs : Dictionary<string, HeaterOutput>
    {
        /// <summary>
        /// Each value is duplicated through HeaterOutput.Copy, so edits to entries in the copy
        /// don't reach the original map.
        /// </summary>
        public HeaterOutputs Copy()
        {
            var copy = new HeaterOutputs();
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
            var otherHeaterOutputs = (HeaterOutputs) obj;
            // Equal counts plus every key of this map being found in the other means both hold the
            // same key set.
            if (Count != otherHeaterOutputs.Count)
            {
                return false;
            }
            foreach (var item in this)
            {
                HeaterOutput value;
                if (!otherHeaterOutputs.TryGetValue(item.Key, out value))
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

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
