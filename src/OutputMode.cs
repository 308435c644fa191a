/*
 * Output modes an output channel can be put in, numbered zero to five.
 */
namespace PrisaDex
{
    public enum OutputMode
    {
        Off = 0,
        ClosedLoopPid = 1,
        Zone = 2,
        OpenLoop = 3,
        MonitorOut = 4,
        WarmupSupply = 5
    }
}
