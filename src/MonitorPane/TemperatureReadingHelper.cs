/*
 * Turns a temperature and its sensor status into display text: the status description when not
 * Valid, "--" when there is no value, otherwise the number alone.
 */
namespace PrisaDex.MonitorPane
{
    using PrisaDex.MLInfrastructure;

    public static class TemperatureReadingHelper
    {
        public const string NotAvailableValue = "--";

        public static string GenerateTemperatureText(Temperature temperature, TemperatureSensorStatus status)
        {
            if (status != TemperatureSensorStatus.Valid)
            {
                return status.GetDescription();
            }
            if (temperature == null || !temperature.Value.HasValue)
            {
                return NotAvailableValue;
            }
            // Keeps only the text before the first space; if ToString gives "4.215 K", this
            // returns "4.215".
            return temperature.ToString().Split(' ')[0];
        }
    }
}
