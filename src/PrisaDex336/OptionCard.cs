/*
 * Option card kinds, with None as the zero default.
 */
namespace PrisaDex.PrisaDex336
{
    public enum OptionCard
    {
        None = 0,
        Thermocouple = 1,
        Capacitance = 2,
        Scanner = 3
    }
}
