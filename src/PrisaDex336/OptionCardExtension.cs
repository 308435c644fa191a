using System;
using System.ComponentModel;

namespace PrisaDex.PrisaDex336
{
    /// <summary>
    /// PrisaDex.PrisaDex336.OptionCard extension class mainly for conversion from string to enum.
    /// </summary>
    public static class OptionCardExtension
    {
        /// <summary>
        /// Converts "none"/"thermocouple"/"capacitance"/"scanner" in string to OptionCard enum type.
        /// </summary>
        /// <param name="optionCard"></param>
        /// <exception cref="InvalidEnumArgumentException">Throws if input optionCard is none of the 4 OptionCard type.</exception>
        /// <returns>PrisaDex.PrisaDex336.OptionCard enum type converted from the given string.</returns>
        public static OptionCard ToEnumOptionCard(this string optionCard)
        {
            // The names parse in any case, so "none" gives None. A numeric string such as "2"
            // parses too, but only when it is the number of a defined member.
            if (Enum.TryParse(optionCard, true, out OptionCard validOptionCard) && Enum.IsDefined(validOptionCard))
            {
                return validOptionCard;
            }

            throw new InvalidEnumArgumentException(
                "The specified option card '" + optionCard + "' is not a valid PrisaDex 336's OptionCard type (None/Thermocouple/Capacitance/Scanner)."
            );
        }
    }
}
