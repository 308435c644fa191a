using System;
using System.ComponentModel;

namespace PrisaDex
{
    /// <summary>
    /// The temperature sensor status.
    /// </summary>
    public static class TemperatureSensorStatusExtension
    {
        #region Public Methods

        /// <summary>
        /// Convert to the response from the RDGST? ####.
        /// </summary>
        /// <param name="status">The instance on which this method was called.</param>
        /// <remarks>
        /// Query the measurement status for a specified input. Status bits can be OR’d together for multiple errors.
        /// Bit weighting: 128 = Sensor O, 64 = Sensor U, 32 = T O, 16 = T U, (1 if invalid reading)
        /// Query Response will be ddd where ddd can be 000 (no errors) to 240 (all sensor errors).
        /// </remarks>
        public static string ToRdgStQueryResponse(this TemperatureSensorStatus status)
        {
            // Each status maps to exactly one bit; combined device flags cannot be produced from a
            // single enum value.
            int statusFlags;
            switch (status)
            {
                case TemperatureSensorStatus.Valid:
                    statusFlags = 0;
                    break;
                case TemperatureSensorStatus.T_Under:
                    statusFlags = (int)Status.Tunder;
                    break;
                case TemperatureSensorStatus.T_Over:
                    statusFlags = (int)Status.Tover;
                    break;
                case TemperatureSensorStatus.S_Zero:
                    statusFlags = (int)Status.Szero;
                    break;
                case TemperatureSensorStatus.S_Over:
                    statusFlags = (int)Status.Sover;
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(status), (int)status, typeof(TemperatureSensorStatus));
            }

            // The response is zero-padded to three digits; for example, T_Over (32) becomes "032".
            return statusFlags.ToString("000");
        }

        /// <summary>
        /// Precedence when several bits are set is S_Over, then S_Zero, then T_Over, then T_Under;
        /// for example, 160 (128+32) maps to S_Over.
        /// </summary>
        public static TemperatureSensorStatus ToTemperatureSensorStatus(this int status)
        {
            var deviceStatus = (Status)status;

            if (deviceStatus.HasFlag(Status.Sover))
            {
                return TemperatureSensorStatus.S_Over;
            }
            else if (deviceStatus.HasFlag(Status.Szero))
            {
                return TemperatureSensorStatus.S_Zero;
            }
            else if (deviceStatus.HasFlag(Status.Tover))
            {
                return TemperatureSensorStatus.T_Over;
            }
            else if (deviceStatus.HasFlag(Status.Tunder))
            {
                return TemperatureSensorStatus.T_Under;
            }
            else
            {
                // Bits outside 16 to 128, such as 1, are ignored and the result is Valid.
                return TemperatureSensorStatus.Valid;
            }
        }

        #endregion

        #region Private Enum

        [Flags]
        private enum Status
        {
            Valid = 0,
            Tunder = 16,
            Tover = 32,
            Szero = 64,
            Sover = 128,
        }

        #endregion
    }
}
