/*
 * An immutable set of output-mode settings: the mode, the name of the input channel that feeds the
 * output, and the power-up flag. It has value equality and can render itself as the instrument's
 * comma-separated reply to an output-mode query.
 */
using System;
using PrisaDex.PrisaDex336;
using MCSPlatformCommon.Drivers;

namespace PrisaDex
{
    public class OutputModeParams : IEquatable<OutputModeParams>
    {
        public OutputModeParams(OutputMode outputMode, string inputChannel, bool isPowerUpEnabled)
        {
            OutputMode = outputMode;
            InputChannel = inputChannel;
            IsPowerUpEnabled = isPowerUpEnabled;
        }

        public OutputMode OutputMode { get; }

        public string InputChannel { get; }

        public bool IsPowerUpEnabled { get; }

        public string ConstructQueryResponseString(OptionCard optionCard)
        {
            int inputChannelValue;
            // When a scanner option card is fitted, the channel name maps to its number through a
            // different enum. Enum.Parse matches case-sensitively here and throws
            // ArgumentException for a name that is not in the chosen enum.
            if (optionCard == OptionCard.Scanner)
            {
                inputChannelValue = (int)Enum.Parse(typeof(InputChannelWithScannerOptionCard), InputChannel);
            }
            else
            {
                inputChannelValue = (int)Enum.Parse(typeof(InputChannel), InputChannel);
            }
            var isPowerUpEnabled = ScpiUtilities.ToScpi(IsPowerUpEnabled);

            // The fields come in the order mode, input, power-up; the mode and input are integers
            // and the flag is SCPI boolean text.
            return $"{(int) OutputMode},{inputChannelValue},{isPowerUpEnabled}";
        }

        public bool Equals(OutputModeParams other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return OutputMode == other.OutputMode && 
                   string.Equals(InputChannel, other.InputChannel) && 
                   IsPowerUpEnabled == other.IsPowerUpEnabled;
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

            return Equals((OutputModeParams) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The mode's integer value seeds the hash, and unchecked lets the 397 multiplier
                // wrap on overflow.
                var hashCode = (int) OutputMode;
                hashCode = (hashCode*397) ^ (InputChannel != null ? InputChannel.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ IsPowerUpEnabled.GetHashCode();
                return hashCode;
            }
        }
    }
}
