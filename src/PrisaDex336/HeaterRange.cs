/*
 * Heater range levels, ordered so that Off is 0 and High is 3.
 */
namespace PrisaDex.PrisaDex336
{
    public enum HeaterRange
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
