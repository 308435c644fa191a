/*
 * Joins every loop measurement into one comma-separated header or data row, in the dictionary's
 * enumeration order.
 */
using System;

namespace PrisaDex
{
    using System.Collections.Generic;
    using System.Linq;

    public class LoopMeasurements : Dictionary<string, LoopMeasurement>
    {
        private const string Delimiter = ",";

        /// <summary>
        /// TrimEnd removes every trailing comma, including any ending the last loop's own text; an
        /// empty dictionary gives an empty string.
        /// </summary>
        public string HeaderText => this.Aggregate(
            string.Empty,
            (current, loopMeasurement) => current + loopMeasurement.Value.HeaderText + Delimiter).TrimEnd(Delimiter.ToCharArray());

        public override string ToString()
        {
            return this.Aggregate(
                string.Empty,
                (current, loopMeasurement) => current + loopMeasurement.Value + Delimiter).TrimEnd(Delimiter.ToCharArray());
        }
    }
}
