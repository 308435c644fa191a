using System;
using System.Linq;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex
{
    /// <summary>
    /// A class describing a temperature measurement from a temperature controller.
    /// </summary>
    public class TemperatureControllerMeasurement
    {
        #region private fields

        private const string Delimiter = ",";

        #endregion

        public DateTime Timestamp { get; set; }

        public MCSPlatformCommon.Drivers.TemperatureControlState ControlState { get; set; }

        /// <summary>
        /// LoopMeasurements associated with each loop output.
        /// The key is the output channel.
        /// </summary>
        public LoopMeasurements LoopMeasurements { get; } = new LoopMeasurements();

        /// <summary>
        /// InputMeasurements associated with unused inputs.
        /// The key is the input channel.
        /// </summary>
        public InputMeasurements InputMeasurements { get; } = new InputMeasurements();

        /// <summary>
        /// Optional user measurement.
        /// </summary>
        public IUserMeasurement UserMeasurement { get; set; }

        /// <summary>
        /// Get header text.
        /// includes all measurements: loops, inputs and user measurement.
        /// </summary>
        public string HeaderText
        {
            get
            {
                // The first two columns are always present; the loop and input columns are added
                // only when their header text is non-empty, so no empty fields appear between
                // delimiters.
                string header = "Timestamp" + Delimiter + "Driver control state";
                if (!string.IsNullOrEmpty(LoopMeasurements.HeaderText)) header += Delimiter + LoopMeasurements.HeaderText;
                if (!string.IsNullOrEmpty(InputMeasurements.HeaderText)) header += Delimiter + InputMeasurements.HeaderText;
                // The header must list columns in the same order as ToString, or the rows no
                // longer line up with the header.
                if (UserMeasurement != null) header += Delimiter + UserMeasurement.HeaderText;

                return header;
            }
        }

        /// <summary>
        /// Get the temperature data which corresponds to the key.
        /// </summary>
        /// <param name="key">The key to look up.</param>
        /// <returns>The temperature data.</returns>
        /// <exception cref="System.ArgumentException">Thrown when no data corresponds to the key</exception>
        public InputMeasurement GetInputMeasurement(string key)
        {
            InputMeasurement inputMeasurement;
            // A loop key is tried before an input key, so a key present in both resolves to the
            // loop's input measurement.
            if (LoopMeasurements.ContainsKey(key))
            {
                inputMeasurement = LoopMeasurements[key].InputMeasurement;
            }
            else if (InputMeasurements.ContainsKey(key))
            {
                inputMeasurement = InputMeasurements[key];
            }
            else
            {
                // An unknown key throws instead of returning null, so callers need no null check.
                throw new ArgumentException("No such temperature measurement with the specified key '" + key + "'.");
            }

            return inputMeasurement;
        }

        /// <summary>
        /// Get a string representation of this instance.
        /// </summary>
        /// <returns>
        /// A string that represents the full temperature measurement.
        /// </returns>
        public override string ToString()
        {
            // The format uses a 12-hour clock with an AM/PM marker and no date; for example,
            // 13:05:09.250 is written as "01:05:09.250 PM".
            var text = Timestamp.ToString("hh:mm:ss.fff tt") + Delimiter + ControlState;
            // Empty loop or input text is skipped, in the same way as in HeaderText, to keep
            // columns aligned.
            if (!string.IsNullOrEmpty(LoopMeasurements.ToString())) text += Delimiter + LoopMeasurements;
            if (!string.IsNullOrEmpty(InputMeasurements.ToString())) text += Delimiter + InputMeasurements;
            if (UserMeasurement != null) text += Delimiter + UserMeasurement;
            return text;
        }
    }
}
