/*
 * Settings describing one heater output: channel, heater resistance and power, output units, and
 * whether it is bipolar.
 */
namespace PrisaDex
{
    public interface IOutput
    {
        #region Public Properties

        string Channel { get; set; }

        double HeaterResistance { get; set; }

        double HeaterPower { get; set; }

        string OutputUnits { get; set; }

        bool IsBipolar { get; set; }

        #endregion
    }
}
