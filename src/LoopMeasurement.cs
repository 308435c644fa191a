using System;

namespace PrisaDex
{
    using MCSPlatformCommon.Drivers;

    /// <summary>
    /// One loop's state, input and output as comma-separated text.
    /// </summary>
    public class LoopMeasurement
    {
        private const string Delimiter = ",";

        /// <summary>
        /// Initializes a new instance of the <see cref="LoopMeasurement"/> class.
        /// </summary>
        public LoopMeasurement()
        {
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the input measurement.
        /// </summary>
        /// <value>
        /// The input measurement.
        /// </value>
        public InputMeasurement InputMeasurement { get; set; }

        /// <summary>
        /// Gets or sets the output measurement.
        /// </summary>
        /// <value>
        /// The output measurement.
        /// </value>
        public OutputMeasurement OutputMeasurement { get; set; }

        /// <summary>
        /// Gets or sets the control state.
        /// </summary>
        /// <value>
        /// The control state.
        /// </value>
        public TemperatureControlState ControlState { get; set; }

        /// <summary>
        /// Gets the header text.
        /// </summary>
        /// <value>
        /// The header text.
        /// </value>
        public string HeaderText => $"Loop control state ({Key}){Delimiter}{InputMeasurement.HeaderText}{Delimiter}{OutputMeasurement.HeaderText}";

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Same column order as HeaderText: state, input, output.
            return ControlState.ToString() + Delimiter + InputMeasurement + Delimiter + OutputMeasurement;
        }
    }
}
