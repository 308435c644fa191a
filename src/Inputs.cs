/*
 * A dictionary of inputs that is serialized as repeated Input elements, with a deep copy, a lookup
 * of the sample-space input and equality that ignores order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaDex
{
    [CollectionDataContract(ItemName = "Input", Namespace = "")]
    public class Inputs : Dictionary<string, Input>
    {
        public Inputs Copy()
        {
            var inputs = new Inputs();
            foreach (var entry in this)
            {
                inputs.Add(entry.Key, entry.Value.Copy());
            }

            return inputs;
        }

        /// <summary>
        /// Returns the first entry flagged as sample-space, in enumeration order; if none is
        /// flagged, the key is an empty string and the value is null, so callers must check the
        /// value before using it.
        /// </summary>
        public KeyValuePair<string, Input> GetSampleSpaceInput()
        {
            foreach (var input in this)
            {
                if (input.Value.IsSampleSpaceInput)
                {
                    return input;
                }
            }

            return new KeyValuePair<string, Input>(string.Empty, null);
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

            var otherInputs = (Inputs) obj;
            if (Count != otherInputs.Count)
            {
                return false;
            }

            // Equal counts plus every key found with an equal Input mean both dictionaries hold
            // the same pairs, whatever their insertion order.
            foreach (var input in this)
            {
                if (!otherInputs.TryGetValue(input.Key, out var otherInput))
                {
                    return false;
                }

                if (!otherInput.Equals(input.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = 77;
            foreach (var entry in this)
            {
                // XOR makes the result independent of enumeration order, in line with Equals.
                hashCode ^= entry.GetHashCode();
            }

            return hashCode;
        }
    }
}
