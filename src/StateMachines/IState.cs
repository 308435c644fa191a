/*
 * One disposable state in the temperature control state machine: it reports its
 * TemperatureControlState, runs an entry action for a transition, and handles each command.
 */
using System;
using PrisaDex.StateMachines;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.StateMachines
{
    public interface IState : IDisposable
    {
        TemperatureControlState ControlState { get; }

        void ExecuteEntryAction(StateTransition stateTransition);
        void TurnOff();
        void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress);
        void Pause();
        void Stop();
        void Resume();
        IStateController StateController { get; set; }
    }
}
