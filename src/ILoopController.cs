/*
 * Contract for driving one loop, identified by its access key, to a temperature or setpoint,
 * either blocking or as a task, with a ramp mode, a ramp rate in degrees per minute and a
 * cancellation token; each call yields a GoToTemperatureResult. Besides the loop's own events it
 * raises one for a canceled go-to-temperature, and it offers turn-off with an optional exception,
 * stop, pause and resume. The wrapped ILoop is exposed directly.
 */
namespace PrisaDex
{
    using PrisaDex.Errors;
    using PrisaDex.StateMachines;
    using MCSPlatformCommon.Drivers;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ILoopController : IDisposable
    {
        #region Public Events

        event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<GoToTemperatureCanceledEventArgs> GoToTemperatureCanceled;

        event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        #endregion

        #region Public Properties

        TemperatureControlState ControlState { get; }

        string AccessKey { get; }

        ILoop Loop { get; }

        #endregion

        #region Public Methods and Operators

        GoToTemperatureResult GoToTemperature(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken);

        /// <summary>
        /// Same as the overload above plus a flag for whether data acquisition is running, the same
        /// flag ILoop.StartRamp takes.
        /// </summary>
        GoToTemperatureResult GoToTemperature(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken,
            bool isDataAcquisitionInProgress);

        /// <summary>
        /// Takes a setpoint rather than a temperature; both values are in the loop's preferred
        /// units.
        /// </summary>
        GoToTemperatureResult GoToSetpoint(
            double setpointInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken);

        Task<GoToTemperatureResult> GoToTemperatureAsync(
            double temperatureInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken);

        Task<GoToTemperatureResult> GoToSetpointAsync(
            double setpointInPreferredUnits,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            CancellationToken cancellationToken);

        void TurnOff(Exception ex = null);

        void Stop();

        void Pause();

        void Resume();

        #endregion
    }
}
