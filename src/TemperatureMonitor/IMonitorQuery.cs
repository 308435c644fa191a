/*
 * Returns one TemperatureControllerMeasurement when it is called.
 */
namespace PrisaDex.TemperatureMonitor
{
    public interface IMonitorQuery
    {
        TemperatureControllerMeasurement GetTemperatureControllerMeasurement();
    }
}
