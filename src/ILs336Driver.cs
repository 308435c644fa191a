/*
 * Driver contract for a temperature controller, combining ITemperatureController, IDriver and
 * property-change notification. It exposes the configuration, control and sample loop names,
 * loops, inputs, preferred units, setpoint limits and ramp rate. It also offers going to a
 * temperature, reading temperatures, heater output and input measurements, turning off heaters,
 * changing curves, and raw text reads, writes and queries. The sensor status enum lives alongside
 * it.
 */
namespace PrisaDex
{
    using MCSPlatformCommon.Drivers;
    using System.ComponentModel;
    using System.Threading;
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.Enums;

    public interface ILs336Driver : ITemperatureController, IDriver, INotifyPropertyChanged
    {
        #region Public Properties
        ITemperatureControllerConfiguration TemperatureControllerConfiguration { get; }

        string ControlLoop { get; }

        string SampleLoop { get; }

        Loops Loops { get; }

        Inputs Inputs { get; }

        TemperatureUnits PreferredUnits { get; }

        double DestinationSetpointInPreferredUnits { get; }

        double MaximumSetpointInPreferredUnits { get; }

        double MinimumSetpointInPreferredUnits { get; }

        double RampRateInKelvinPerMinute { get; }

        #endregion

        #region Public Methods and Operators

        ControlType ControlType { get; }

        /// <summary>
        /// This overload returns nothing and takes no cancellation token, unlike the two below,
        /// which return a GoToTemperatureResult.
        /// </summary>
        void GoToTemperature(Temperature temperature, double rampRateInDegreesPerMinute);

        GoToTemperatureResult GoToTemperature(Temperature temperature, CancellationToken cancellationToken);

        GoToTemperatureResult GoToTemperature(
            Temperature temperature,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken);

        InputMeasurement GetLatestInputMeasurement(string key);

        Temperature ReadTemperature(string accessKeyOrInputChannel);

        HeaterOutput ReadHeaterOutput(string accessKeyOrOutputChannel);

        void TurnOffAllHeaters();

        void ChangeCurve(string inputChannel, int curveNumber);

        /// <summary>
        /// Raw text communication with the instrument, below the typed calls above.
        /// </summary>
        string Read();

        void Write(string command);

        string Query(string query);

        #endregion
    }

    /// <summary>
    /// Status of a sensor reading; each value other than Valid carries a short description for
    /// display.
    /// </summary>
    public enum TemperatureSensorStatus
    {
        // ReSharper disable once InconsistentNaming
        /// <summary>
        ///     0
        /// </summary>
        Valid = 0, // 0

        /// <summary>
        ///     1
        /// </summary>
        [Description("T.Under")]
        T_Under = 1, // 1

        /// <summary>
        ///     2
        /// </summary>
        [Description("T.Over")]
        T_Over = 2, // 2

        /// <summary>
        ///     3
        /// </summary>
        [Description("S.Zero")]
        S_Zero = 3, // 3

        /// <summary>
        ///     4
        /// </summary>
        [Description("S.Over")]
        S_Over = 4 // 4
    }
}
