namespace PrisaDex
{
    using System;

    /// <summary>
    /// Drives a setpoint ramp and raises SetpointRampDone when it ends.
    /// </summary>
    public interface IRampController : IDisposable
    {
        #region Public Events

        event EventHandler SetpointRampDone;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the starting setpoint in SI.
        /// </summary>
        /// <value>
        ///     The starting setpoint in si.
        /// </value>
        double StartingSetpoint { get; }

        /// <summary>
        ///     Gets the temperature setpoint in SI.
        /// </summary>
        /// <value>
        ///     The temperature setpoint in si.
        /// </value>
        double DestinationSetpoint { get; }

        /// <summary>
        ///     Gets the ramp mode of the Ramp
        /// </summary>
        /// <value>
        ///     The ramp mode.
        /// </value>
        TemperatureRampMode RampMode { get; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Starts the ramp.
        /// </summary>
        /// <param name="toSetpoint">To set point in si.</param>
        /// <param name="rampMode">The ramp mode.</param>
        /// <param name="rampRateInDegreesPerMinute">The ramp rate in degrees per minute.</param>
        /// <param name="isDataAcquisitionInProgress">
        /// Indicates whether data acquisition is in progress
        /// </param>
        void StartRamp(
            double toSetpoint,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            bool isDataAcquisitionInProgress);

        /// <summary>
        ///     Stops the ramp.
        /// </summary>
        void StopRamp();

        #endregion
    }
}
