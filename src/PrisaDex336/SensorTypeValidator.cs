namespace PrisaDex.PrisaDex336
{
    using System;
    using System.Collections.Generic;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;

    /// <summary>
    /// Validates whether the sensor type is valid for the given input.
    /// </summary>
    public class SensorTypeValidator : ISensorTypeValidator
    {
        private readonly OptionCard optionCard;
        private readonly ILogger logger;

        /// <summary>
        /// Creates a new <see cref="SensorTypeValidator"/> instance with the given option card type and logger.
        /// </summary>
        /// <param name="optionCard"></param>
        /// <param name="logger"></param>
        public SensorTypeValidator(OptionCard optionCard, ILogger logger)
        {
            this.optionCard = optionCard;
            this.logger = logger;
        }

        /// <summary>
        /// Checks whether the sensor type is valid for the given input channel.
        /// </summary>
        /// <param name="inputChannel">The input channel.</param>
        /// <param name="sensorTypeString">The sensor type as a string.</param>
        /// <exception cref="ArgumentException">Throws if the given sensor type is not a valid one for the given input.</exception>
        public void ThrowIfInvalid(string inputChannel, string sensorTypeString)
        {

            // Numeric strings also parse here, as the underlying enum value.
            if (!Enum.TryParse(sensorTypeString, out SensorType sensorType))
            {
                string errorMessage = "'sensorTypeString' parameter (" + sensorTypeString + ") must be 'Disabled', 'Diode', 'PtcRtd', 'NtcRtd', 'Thermocouple', or 'Capacitance'.";
                throw new ArgumentException(errorMessage, nameof(sensorTypeString));
            }


            // Only the None, Scanner and Thermocouple option cards are handled. The Capacitance
            // card, and any other value, is rejected for every input.
            switch (this.optionCard)
            {
                case OptionCard.None:
                case OptionCard.Scanner:
                    ThrowIfNotStandardSensorType(sensorType);
                    break;
                case OptionCard.Thermocouple:
                    ValidateSensorTypeWhenThermocoupleCardIsInstalled(inputChannel, sensorType);
                    break;
                default:
                    string message = $"Invalid option card - {this.optionCard}.";

                    this.logger.Error(message);
                    throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// When OptionCard.Thermocouple is installed, channels 'A' &amp; 'B' behave differently from channels 'C' &amp; 'D'.
        /// This function validates against these differences. 
        /// </summary>
        /// <param name="inputChannel">A/B/C/D.</param>
        /// <param name="sensorType">Type of sensor.</param>
        private void ValidateSensorTypeWhenThermocoupleCardIsInstalled(string inputChannel, SensorType sensorType)
        {
            switch (inputChannel)
            {
                case "A":
                case "B":
                    ThrowIfNotStandardSensorType(sensorType);
                    break;
                case "C":
                case "D":
                    // Thermocouple sensors are allowed only on inputs C and D, and only when the
                    // thermocouple card is installed.
                    ThrowIfInvalidForInputsCAndDWithThermocouple(sensorType);
                    break;
                default:
                    // With the thermocouple card, any channel other than "A" to "D" is rejected,
                    // for example "D2".
                    throw new ArgumentException(nameof(inputChannel));
            }
        }

        /// <summary>
        /// Checks whether the sensor type is valid for the standard configuration.
        /// </summary>
        /// <param name="sensorType"></param>
        /// <exception cref="ArgumentException">Throws if the provided sensorType is invalid for standard configuration.</exception>
        private void ThrowIfNotStandardSensorType(SensorType sensorType)
        {
            var validSensorTypes = new List<SensorType>
            {
                SensorType.Disabled,
                SensorType.Diode,
                SensorType.PtcRtd,
                SensorType.NtcRtd
            };

            ThrowIfInvalid(sensorType, validSensorTypes);
        }

        /// <summary>
        /// Throws if the provided sensorType is invalid for Thermocouple configuration on C&amp;D.
        /// </summary>
        /// <param name="sensorType"></param>
        /// <exception cref="ArgumentException">Throws if the provided sensorType is invalid for Thermocouple configuration on C&amp;D.</exception>
        private void ThrowIfInvalidForInputsCAndDWithThermocouple(SensorType sensorType)
        {
            var validSensorTypes = new List<SensorType>
            {
                SensorType.Disabled,
                SensorType.Diode,
                SensorType.PtcRtd,
                SensorType.NtcRtd,
                SensorType.Thermocouple
            };

            ThrowIfInvalid(sensorType, validSensorTypes);
        }

        /// <summary>
        /// Checks whether the given sensor type is valid (exists in the provided valid sensor types list).
        /// </summary>
        /// <param name="sensorType">The sensor type.</param>
        /// <param name="validSensorTypes">List of valid sensor types.</param>
        /// <exception cref="ArgumentException">Throws if the given sensor type does not exist in the provided valid sensor types list.</exception>
        private void ThrowIfInvalid(SensorType sensorType, List<SensorType> validSensorTypes)
        {
            if (!validSensorTypes.Contains(sensorType))
            {
                string errorMessage = $"'{nameof(sensorType)}' parameter ({sensorType}) is invalid for this input.";
                throw new ArgumentException(errorMessage, nameof(sensorType));
            }
        }
    }
}
