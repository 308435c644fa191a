/*
 * An immutable snapshot of a heater output reading, exposed to scripting, with a readable text
 * form and value equality. Equality and the hash use OutputPercent, units and status but not
 * HeaterRange, so two readings that differ only in range compare equal and hash alike.
 */
using System;
using PrisaDex.PrisaDex336;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    [Scriptable]
    public class HeaterOutput : IEquatable<HeaterOutput>
    {
        public HeaterOutput(
            double outputPercent,
            int heaterRange,
            HeaterOutputUnits heaterOutputUnits,
            HeaterStatus heaterStatus)
        {
            OutputPercent = outputPercent;
            HeaterRange = heaterRange;
            HeaterOutputUnits = heaterOutputUnits;
            HeaterStatus = heaterStatus;
        }

        [Scriptable]
        public double OutputPercent { get; }

        [Scriptable]
        public int HeaterRange { get; }

        [Scriptable]
        public HeaterOutputUnits HeaterOutputUnits { get; }

        [Scriptable]
        public HeaterStatus HeaterStatus { get; }

        public override string ToString()
        {
            // For example, an output of 12.34 prints as 12.3% followed by the units name in
            // parentheses and the range; F1 follows the current culture's decimal separator.
            var result = $"{OutputPercent:F1}% ({HeaterOutputUnits}) at range {HeaterRange}";
            if (HeaterStatus != HeaterStatus.Valid)
            {
                // Only a status other than Valid appends its description.
                result += " ," + HeaterStatus.GetDescription();
            }

            return result;
        }

        public bool Equals(HeaterOutput other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return OutputPercent.Equals(other.OutputPercent)
                   && HeaterOutputUnits == other.HeaterOutputUnits
                   && HeaterStatus == other.HeaterStatus;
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

            // The exact-type check keeps an instance of a derived class from comparing equal to a
            // plain HeaterOutput.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((HeaterOutput) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (OutputPercent.GetHashCode() * 397 ^ (int)HeaterOutputUnits) * 397 ^ (int)HeaterStatus;
            }
        }
    }
}
