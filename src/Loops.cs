/*
 * A name-keyed set of loops, serialized as a data contract collection of Loop items. Copy builds a
 * new collection from each loop's own Copy, and Equals compares two collections by their names and
 * loops, whatever their order.
 */
namespace PrisaDex
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "", ItemName = "Loop")]
    public class Loops : Dictionary<string, Loop>
    {
        public Loops Copy()
        {
            var loops = new Loops();

            foreach (var loop in this)
            {
                // Keys are reused as they are, while each value comes from that loop's own Copy.
                loops.Add(loop.Key, loop.Value.Copy());
            }

            return loops;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A subclass instance never equals a Loops instance, even with the same contents.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var other = (Loops)obj;

            // Equal counts, plus each key found in the other with an equal loop, mean both hold
            // the same names.
            if (Count != other.Count)
            {
                return false;
            }

            foreach (var loop in this)
            {
                if (!other.TryGetValue(loop.Key, out var otherLoop))
                {
                    return false;
                }

                if (!otherLoop.Equals(loop.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Equal collections hold the same number of loops, so the count hashes alike for them.
            return Count;
        }
    }
}
