using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    public class OutputMeasurement
    {
        public TemperatureUnits PreferredUnits { get; set; }
        public double SetpointInPreferredUnits { get; set; }
        public double OutputPercent { get; set; }
        public HeaterStatus HeaterStatus { get; set; }
        public int HeaterRange { get; set; }
        public double RampRate { get; set; }
        public bool IsSetpointRamping { get; set; }
        public double P { get; set; }
        public double I { get; set; }
        public double D { get; set; }

        public string HeaderText
        {
            get
            {
                // The header has nine columns in the same order as ToString. Only the setpoint
                // column names a unit, taken from PreferredUnits, so the header must be built with
                // the same units as the rows it heads.
                return "Setpoint[" + PreferredUnits.GetDescription() + "]," +
                       "Output[%]," +
                       "Heater status," +
                       "Heater range," +
                       "Ramp rate [deg./min]," +
                       "Ramping," +
                       "P," +
                       "I," +
                       "D";
            }
        }

        public override string ToString()
        {
           // Setpoint uses 3 decimals, output 2, and ramp rate and P, I, D 1 each, after a point
           // whatever the culture. Rows are comma-separated to match HeaderText.
           return System.FormattableString.Invariant($"{SetpointInPreferredUnits:F3},{OutputPercent:F2},{HeaterStatus},{HeaterRange},{RampRate:F1},{IsSetpointRamping},{P:F1},{I:F1},{D:F1}");
        }
    }
}
