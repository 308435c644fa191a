/*
 * Takes a GoToTemperatureResult and logs it, returning nothing.
 */
namespace PrisaDex.Logging
{
    public interface IGoToTemperatureResultLogger
    {
        void Log(GoToTemperatureResult goToTemperatureResult); 
    }
}
