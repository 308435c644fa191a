/*
 * One input's measurement as three CSV fields that match HeaderText: temperature and drift to
 * three decimals in the invariant culture, so 4.2 writes 4.200, plus the status name.
 */
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    public class InputMeasurement
    {
        public TemperatureUnits PreferredUnits { get; set; }

        public double TemperatureInPreferredUnits { get; set; }

        public TemperatureSensorStatus Status { get; set; }

        public double DriftPerMinute { get; set; }

        public string HeaderText =>
            $"Temperature[{PreferredUnits.GetDescription()}],Sensor status,Drift[deg./min]";

        public override string ToString()
        {
            return System.FormattableString.Invariant($"{TemperatureInPreferredUnits:F3},{Status},{DriftPerMinute:F3}");
        }
    }
}
