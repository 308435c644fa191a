/*
 * Writes each non-null ramp result to a log4net logger as one Info line built from its ToString.
 * It also supplies a pattern layout whose file header is the result type's static header text plus
 * CRLF.
 */
using log4net;
using log4net.Layout;

namespace PrisaDex.Logging
{
    public class GoToTemperatureResultLogger : IGoToTemperatureResultLogger
    {
        private readonly ILog log;

        public GoToTemperatureResultLogger(ILog log)
        {
            this.log = log;
        }

        public void Log(GoToTemperatureResult goToTemperatureResult)
        {
            if (goToTemperatureResult == null)
            {
                return;
            }

            this.log?.Info(goToTemperatureResult.ToString());
        }
    }

    public class GoToTemperatureResultLogPatternLayout : PatternLayout
    {
        public override string Header => GoToTemperatureResult.HeaderText + "\r\n";
    }
}
