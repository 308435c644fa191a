/*
 * Takes a plain text message and logs it, returning nothing.
 */
namespace PrisaDex.Logging
{
    public interface ITemperatureLogger
    {
        void Log(string message); 
    }
}
