/*
 * Contract for one control loop: its input and output, setpoint limits, and the PID, heater-range,
 * ramp-rate, setpoint-offset and settle-criteria domain tables it uses, with separate ascending
 * and descending tables for heater range and ramp rate. It raises events for settling, state
 * changes, sensor and heater errors, an unexpected heater off and heater full power. It is started
 * with a state controller, then driven by ramp, pause, resume, stop and turn-off calls, is
 * disposable, and copies its control state into a loop measurement on request.
 */
namespace PrisaDex
{
    using PrisaDex.DomainControllers;
    using PrisaDex.Errors;
    using PrisaDex.StateMachines;
    using MCSPlatformCommon.Drivers;
    using System;

    public interface ILoop : IDisposable
    {
        #region Public Events

        event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        #endregion

        #region Public Properties

        Input Input { get; set; }

        Output Output { get; set; }

        double MaximumSetpointInPreferredUnits { get; set; }

        double MinimumSetpointInPreferredUnits { get; set; }

        PidDomainTable PidDomainTable { get; set; }

        HeaterRangeDomainTable AscendingHeaterRangeDomainTable { get; set; }

        HeaterRangeDomainTable DescendingHeaterRangeDomainTable { get; set; }

        RampRateDomainTable AscendingRampRateDomainTable { get; set; }

        RampRateDomainTable DescendingRampRateDomainTable { get; set; }

        SetpointOffsetDomainTable SetpointOffsetDomainTable { get; set; }

        SettleCriteriaDomainTable SettleCriteriaDomainTable { get; set; }

        string InputToDetectSettle { get; set; }

        double SetpointToDetectSettle { get; set; }

        IStateController StateController { get; }

        TemperatureControlState ControlState { get; }

        #endregion

        #region Public Methods and Operators

        void Start(IStateController controller);

        void TurnOff();

        void StartRamp(
            double destinationSetpoint,
            TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute,
            bool isDataAcquisitionInProgress);

        void Pause();

        void Resume();

        void Stop();

        void UpdateControlStateInLoopMeasurement(LoopMeasurement loopMeasurement);

        #endregion
    }
}
