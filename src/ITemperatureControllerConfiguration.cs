/*
 * Read-only view of the controller settings: instrument name and option card, logger names,
 * monitor and drift timing, control type with sample and control loop names, loop and input
 * collections, display and detection options, temperature limits and simulator parameters.
 * ForceReset is the only settable member, and GetInput looks up one input by key.
 */
namespace PrisaDex
{
    using PrisaDex.PrisaDex336.InstrumentSimulator;

    public interface ITemperatureControllerConfiguration
    {
        #region Public Properties

        string InstrumentName { get; }

        string OptionCard { get; }

        bool ForceReset { get; set; }

        string Log4NetLoggerName { get; }

        string Log4NetCommunicationLoggerName { get; }

        string Log4NetTemperatureLoggerName { get; }

        string Log4NetTemperatureControlResultLoggerName { get; }

        bool StartRampFromCurrentSetpoint { get; }

        int MonitorIntervalMilliseconds { get; }

        double DriftMeasurementSeconds { get; }

        bool InitializeOnUnknownToRampingTransition { get; }

        ControlType ControlType { get; }

        string SampleLoop { get; }

        string ControlLoop { get; }

        Loops Loops { get; }

        Inputs Inputs { get; }

        string Filename { get; }

        bool EnableFourLoopDisplayMode { get; }

        double StepChangeSetpointWaitTime { get; }

        int UnexpectedHeaterOffDetectionCount { get; }

        double Minimum1XDegrees { get; }

        double AllowedHeaterFullPowerSeconds { get; }

        bool DoNotRampWhenDescending { get; }

        SimulatorModeParams SimulatorModeParams { get; }

        /// <summary>
        /// RampRateDomainController reads this once in its constructor to choose the measured
        /// temperature over the setpoint for domain lookups.
        /// </summary>
        bool UseTemperatureReadingForDomainBoundaries { get; }

        double MinTemperatureInKelvinFromTurningOffToOffState { get; }

        double MaxTemperatureInKelvinFromTurningOffToOffState { get; }

        #endregion

        #region Methods

        Input GetInput(string key);

        #endregion
    }
}
