namespace PrisaDex
{
    using System;

    /// <summary>
    /// Raises TemperatureSettled once the settle criteria are met while running.
    /// </summary>
    public interface ISettleDetector : IDisposable
    {
        #region Public Events

        /// <summary>
        /// IsRunning reports whether Start has been called without a later Stop.
        /// </summary>
        event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        bool IsRunning { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        ///     Stops this instance.
        /// </summary>
        void Stop();

        /// <summary>
        ///     Sets the ramp mode.
        /// </summary>
        /// <param name="rampMode">The ramp mode.</param>
        void SetRampMode(TemperatureRampMode rampMode);

        #endregion
    }
}
