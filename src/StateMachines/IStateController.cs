/*
 * Drives the state machine: it exposes CurrentState, accepts commands such as StartRamp, Pause,
 * Resume and TurnOff, and raises events for state changes, settled temperature and sensor or
 * heater faults.
 */
using System;
using PrisaDex.Errors;

namespace PrisaDex.StateMachines
{
    public interface IStateController : IDisposable
    {
        event EventHandler<StateChangedEventArgs> StateChanged;
        event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;
        event EventHandler<SensorErrorEventArgs> SensorErrorDetected;
        event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;
        event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;
        event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        IState CurrentState { get; }

        void Start();
        void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress);
        void TurnOff();
        void Pause();
        void Resume();
        void Stop();
        /// <summary>
        /// Takes a StateTransition, the same type that IState.ExecuteEntryAction receives.
        /// </summary>
        void GoToNextState(StateTransition stateTransition);
    }
}
