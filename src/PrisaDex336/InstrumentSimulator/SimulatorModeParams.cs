/*
 * Holds simulator fault timings and per-channel sensor, heater output and heater range settings as
 * a data contract for serialization. Default builds a fresh set with no faults. Copy gives an
 * instance whose collections come from their own Copy methods. Equals compares the two second
 * counts and the three collections by value.
 */
using System;
using System.Runtime.Serialization;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    /// <summary>
    /// Serializable simulator settings: the faults to simulate, each after its number of seconds
    /// (0 = never), and the initial heater ranges.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SimulatorModeParams : IEquatable<SimulatorModeParams>
    {
        /// <summary>
        /// A new instance on every access: sensors A to D, heater outputs 1 to 4, no faults.
        /// </summary>
        public static SimulatorModeParams Default
        {
            get
            {
                // All three collections are created here so the loops below can add to them, and
                // every access builds a new set, so one caller's changes never reach another
                // caller's Default.
                var value = new SimulatorModeParams {Sensors = new Sensors(), HeaterOutputs = new HeaterOutputs(), HeaterRanges = new HeaterRanges()};
                foreach (var channel in new[] {"A", "B", "C", "D"})
                {
                    value.Sensors.Add(channel, new Sensor {SensorErrorType = TemperatureSensorStatus.Valid});
                }
                foreach (var output in new[] {"1", "2", "3", "4"})
                {
                    value.HeaterOutputs.Add(output, new HeaterOutput {HeaterStatus = HeaterStatus.Valid});
                    // Each heater output starts at range 0, under the same key (1 to 4) that it
                    // has in HeaterOutputs.
                    value.HeaterRanges.Add(output, 0);
                }
                return value;
            }
        }

        [DataMember]
        public int SecondsToThrowExceptionOnWrite { get; set; }

        [DataMember]
        public int SecondsToThrowExceptionOnRead { get; set; }

        [DataMember]
        public Sensors Sensors { get; set; }

        [DataMember]
        public HeaterOutputs HeaterOutputs { get; set; }

        [DataMember]
        public HeaterRanges HeaterRanges { get; set; }

        public SimulatorModeParams Copy()
        {
            // MemberwiseClone copies both second counts. The next lines replace the three shared
            // collection references with the results of their Copy methods, and a null collection
            // stays null.
            var copy = (SimulatorModeParams) MemberwiseClone();
            copy.Sensors = Sensors?.Copy();
            copy.HeaterOutputs = HeaterOutputs?.Copy();
            copy.HeaterRanges = HeaterRanges?.Copy();
            return copy;
        }

        public bool Equals(SimulatorModeParams other)
        {
            if (other == null)
            {
                return false;
            }
            // For the collections, the static object.Equals counts two nulls as equal and a single
            // null as unequal; otherwise the collection's own Equals decides.
            return SecondsToThrowExceptionOnWrite == other.SecondsToThrowExceptionOnWrite
                   && SecondsToThrowExceptionOnRead == other.SecondsToThrowExceptionOnRead
                   && Equals(Sensors, other.Sensors)
                   && Equals(HeaterOutputs, other.HeaterOutputs)
                   && Equals(HeaterRanges, other.HeaterRanges);
        }

        public override bool Equals(object obj)
        {
            // A null argument, or an object of another type, becomes null through the cast and so
            // compares unequal.
            return Equals(obj as SimulatorModeParams);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
