namespace PrisaDex.PrisaDex336
{
    using System;
    using System.Collections.Generic;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;

    /// <summary>
    /// Validates the range configuration for a given sensor.
    /// </summary>
    public class SensorRangeValidator : ISensorRangeValidator
    {
        private readonly INumberRangeValidator numberRangeValidator;

        /// <summary>
        /// The allowed manual range codes for each sensor type are inclusive. Thermocouple and
        /// Disabled accept only 0, and types missing from this table are rejected.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, int>> minMaxRangeDictionary = new Dictionary<string, Tuple<int, int>>
        {
            { SensorType.Diode.ToString(), new Tuple<int, int>(0, 1) },
            { SensorType.PtcRtd.ToString(), new Tuple<int, int>(0, 6) },
            { SensorType.NtcRtd.ToString(), new Tuple<int, int>(0, 8) },
            { SensorType.Thermocouple.ToString(), new Tuple<int, int>(0, 0) },
            { SensorType.Disabled.ToString(), new Tuple<int, int>(0, 0) }
        };

        /// <summary>
        /// Creates a new PrisaDex.PrisaDex336.SensorRangeValidator instance.
        /// </summary>
        /// <param name="numberRangeValidator"></param>
        public SensorRangeValidator(INumberRangeValidator numberRangeValidator)
        {
            this.numberRangeValidator = numberRangeValidator;
        }

        /// <summary>
        /// Checks whether the range config is valid for the given sensor type.
        /// </summary>
        /// <param name="sensorType">The sensor type as a string (Diode/PtcRtd/NtcRtd/Thermocouple/Disabled).</param>
        /// <param name="range">The range configuration.</param>
        /// <exception cref="ArgumentException">Throws if the current range is not a valid one for the given sensor type.</exception>
        public void ThrowIfInvalid(string sensorType, int range)
        {
            // The sensor type lookup is case-sensitive and needs the exact enum name.
            if (!minMaxRangeDictionary.ContainsKey(sensorType))
            {
                throw new ArgumentException(nameof(sensorType));
            }

            int min = minMaxRangeDictionary[sensorType].Item1;
            int max = minMaxRangeDictionary[sensorType].Item2;

            numberRangeValidator.ThrowIfOutOfRange(range, min, max, nameof(range));
        }
    }
}
