/*
 * Passes message strings to a log4net logger at Info level. It also supplies a pattern layout
 * whose header is the static, settable HeaderText plus CRLF, so the header holds whatever
 * HeaderText contains when log4net reads it.
 */
using log4net;
using log4net.Layout;

namespace PrisaDex.Logging
{
    public class TemperatureLogger : ITemperatureLogger
    {       
        private readonly ILog log;
       
        public TemperatureLogger(ILog log)
        {
            this.log = log;
        }

        public static string HeaderText { get; set; }
        
        public void Log(string message)
        {
            this.log?.Info(message);
        }       
    }

    public class TemperatureLogPatterLayout : PatternLayout
    {
        public override string Header => TemperatureLogger.HeaderText + "\r\n";
    }
}
