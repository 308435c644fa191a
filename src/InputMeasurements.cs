/*
 * Measurements for several inputs, keyed by input and written as one CSV row; the header and the
 * row walk the dictionary in the same order, so their columns line up.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrisaDex
{
    public class InputMeasurements : Dictionary<string, InputMeasurement>
    {
        private const string Delimiter = ",";

        /// <summary>
        /// The key prefixes only the first of each input's three headers, e.g. "A
        /// Temperature[...],Sensor status,Drift[deg./min]"; the trailing comma is trimmed, and an
        /// empty dictionary gives "".
        /// </summary>
        public string HeaderText =>
            this.Aggregate(
                string.Empty,
                (current, inputMeasurement) =>
                    $"{current}{inputMeasurement.Key} {inputMeasurement.Value.HeaderText},")
                .TrimEnd(Delimiter.ToCharArray());

        public override string ToString()
        {
            return this.Aggregate(string.Empty, (current, inputMeasurement) => current + inputMeasurement.Value + ",")
                .TrimEnd(Delimiter.ToCharArray());
        }
    }
}
