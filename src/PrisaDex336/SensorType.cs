/*
 * Sensor kinds, numbered so that Disabled is the zero default and Capacitance is 5.
 */
namespace PrisaDex.PrisaDex336
{
    public enum SensorType
    {
        Disabled = 0,
        Diode = 1,
        PtcRtd = 2,
        NtcRtd = 3,
        Thermocouple = 4,
        Capacitance = 5
    }
}
