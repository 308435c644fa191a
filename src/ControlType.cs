/*
 * Lists the three control layouts the configuration and driver report.
 */
namespace PrisaDex
{
    public enum ControlType
    {
        OneLoop = 0,
        OneLoopWithDedicatedSampleSensor = 1,
        TwoLoop = 2
    }
}
