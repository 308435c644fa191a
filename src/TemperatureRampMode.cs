/*
 * Ramp modes; in ramp-rate tables Fast selects the fast multiplier, while Normal and Uniform share
 * the normal one.
 */
namespace PrisaDex
{
    public enum TemperatureRampMode
    {
        /// <summary>
        ///     0
        /// </summary>
        Fast = 0, // 0

        /// <summary>
        ///     1
        /// </summary>
        Normal = 1, // 1

        /// <summary>
        ///     2
        /// </summary>
        Uniform = 2 // 2
    }
}
