/*
 * Settings describing one sensor input: channel, name, sensor type, curve, range choice,
 * compensation, filter settings, preferred temperature units, a shutdown temperature and whether
 * it is the sample-space input.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;

    public interface IInput
    {
        #region Public Properties

        bool IsSampleSpaceInput { get; set; }

        TemperatureUnits PreferredUnits { get; set; }

        string SensorType { get; set; }

        string Channel { get; set; }

        string InputName { get; set; }

        int CurveNumber { get; set; }

        bool AutoRange { get; set; }

        int ManualRange { get; set; }

        bool Compensation { get; set; }

        bool Filter { get; set; }

        int FilterPoints { get; set; }

        int FilterWindow { get; set; }

        double ShutdownTemperature { get; set; }

        #endregion
    }
}
