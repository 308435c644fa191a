/*
 * Computes a drift value, as a double, from each new InputReading.
 */
namespace PrisaDex.TemperatureMonitor
{
    public interface IDriftCalculator
    {
        double CalculateDrift(InputReading newReading);
    }
}
