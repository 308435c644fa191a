/*
 * Runs the temperature-control state machine for one loop. SetKey picks that loop's state objects,
 * error detectors and domain controllers out of per-loop tables, points each of them back at this
 * controller, and subscribes to the detectors. Commands such as StartRamp or Pause are handed to
 * the current state, which picks a transition and calls GoToNextState. ChangeState then runs the
 * target state's entry action, makes it current and raises StateChanged, plus TemperatureSettled
 * when settling data comes along. SetKey must run before Start and before any command, because the
 * state and detector fields stay null until then.
 */
using System;
using PrisaDex.DomainControllers;
using PrisaDex.Errors;
using MCSPlatformCommon.Drivers;
namespace PrisaDex.StateMachines
{
    public class StateController : IStateController, IRequiresKey
    {
        /// <summary>
        /// Per-loop tables indexed by key; SetKey reads one entry from each table, and the
        /// controller keeps nothing else from the tables.
        /// </summary>
        private readonly ISensorErrorDetectors sensorErrorDetectors;
        private readonly IHeaterErrorDetectors heaterErrorDetectors;
        private readonly IHeaterFullPowerDetectors heaterFullPowerDetectors;
        private readonly IUnknownStateDeterminer unknownStateDeterminer;
        private readonly IUnexpectedHeaterOffDetectors unexpectedHeaterOffDetectors;
        private readonly IOffStates offStates;
        private readonly IUnknownStates unknownStates;
        private readonly IRampingStates rampingStates;
        private readonly ISettlingStates settlingStates;
        private readonly IWaitingStates waitingStates;
        private readonly IPausedStates pausedStates;
        private readonly ISettledStates settledStates;
        private readonly IRampControllers rampControllers;
        private readonly IPidDomainControllers pidDomainControllers;
        private readonly IHeaterRangeDomainControllers heaterRangeDomainControllers;
        /// <summary>
        /// The entries SetKey chose for this controller's loop; every one is null until SetKey
        /// runs.
        /// </summary>
        private ISensorErrorDetector sensorErrorDetector;
        private IHeaterErrorDetector heaterErrorDetector;
        private IHeaterFullPowerDetector heaterFullPowerDetector;
        private IUnexpectedHeaterOffDetector unexpectedHeaterOffDetector;
        private IOffState offState;
        private IUnknownState unknownState;
        private IRampingState rampingState;
        private ISettlingState settlingState;
        private IWaitingState waitingState;
        private IPausedState pausedState;
        private ISettledState settledState;
        private IRampController rampController;
        /// <summary>
        /// Guards Dispose so that a second call does not unsubscribe again.
        /// </summary>
        private bool disposed;

        public StateController(
            IUnknownStateDeterminer unknownStateDeterminer,
            ISensorErrorDetectors sensorErrorDetectors,
            IHeaterErrorDetectors heaterErrorDetectors,
            IUnexpectedHeaterOffDetectors unexpectedHeaterOffDetectors,
            IHeaterFullPowerDetectors heaterFullPowerDetectors,
            IUnknownStates unknownStates,
            IOffStates offStates,
            IRampingStates rampingStates,
            IWaitingStates waitingStates,
            ISettlingStates settlingStates,
            IPausedStates pausedStates,
            ISettledStates settledStates,
            IRampControllers rampControllers,
            IPidDomainControllers pidDomainControllers,
            IHeaterRangeDomainControllers heaterRangeDomainControllers)
        {
            this.unknownStateDeterminer = unknownStateDeterminer;
            this.heaterErrorDetectors = heaterErrorDetectors;
            this.sensorErrorDetectors = sensorErrorDetectors;
            this.heaterFullPowerDetectors = heaterFullPowerDetectors;
            this.unexpectedHeaterOffDetectors = unexpectedHeaterOffDetectors;
            this.unknownStates = unknownStates;
            this.offStates = offStates;
            this.rampingStates = rampingStates;
            this.waitingStates = waitingStates;
            this.settlingStates = settlingStates;
            this.pausedStates = pausedStates;
            this.settledStates = settledStates;
            this.rampControllers = rampControllers;
            this.pidDomainControllers = pidDomainControllers;
            this.heaterRangeDomainControllers = heaterRangeDomainControllers;
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;

        public event EventHandler<SensorErrorEventArgs> SensorErrorDetected;

        public event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;

        public event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;

        public event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        public IState CurrentState { get; private set; }

        /// <summary>
        /// The key selects the same loop in every table, so all parts this controller drives belong
        /// to one loop.
        /// </summary>
        public void SetKey(string key)
        {
            this.sensorErrorDetector = this.sensorErrorDetectors[key];
            this.heaterErrorDetector = this.heaterErrorDetectors[key];
            this.heaterFullPowerDetector = this.heaterFullPowerDetectors[key];
            this.unexpectedHeaterOffDetector = this.unexpectedHeaterOffDetectors[key];
            this.unknownState = this.unknownStates[key];
            // Each state gets a back reference so that its command and timer code can call
            // GoToNextState on this controller.
            this.unknownState.StateController = this;
            this.offState = this.offStates[key];
            this.offState.StateController = this;
            this.rampingState = this.rampingStates[key];
            this.rampingState.StateController = this;
            this.waitingState = this.waitingStates[key];
            this.waitingState.StateController = this;
            this.settlingState = this.settlingStates[key];
            this.settlingState.StateController = this;
            this.pausedState = this.pausedStates[key];
            this.pausedState.StateController = this;
            this.settledState = this.settledStates[key];
            this.settledState.StateController = this;
            this.rampController = this.rampControllers[key];
            // The PID and heater range domain controllers are not stored here; they only receive
            // the back reference.
            this.pidDomainControllers[key].StateController = this;
            this.heaterRangeDomainControllers[key].StateController = this;

            // Dispose later removes these handlers from whichever detectors the most recent SetKey
            // chose.
            this.sensorErrorDetector.SensorErrorDetected += this.SensorErrorDetector_SensorErrorDetected;
            this.heaterErrorDetector.HeaterErrorDetected += this.HeaterErrorDetector_HeaterErrorDetected;
            this.heaterFullPowerDetector.HeaterFullPowerDetected += this.HeaterFullPowerDetector_HeaterFullPowerDetected;
            this.unexpectedHeaterOffDetector.UnexpectedHeaterOffDetected += this.UnexpectedHeaterOffDetector_UnexpectedHeaterOffDetected;

            // CurrentState is set without running any entry action or raising StateChanged; Start
            // performs the first real transition.
            this.CurrentState = this.unknownState;
        }

        public void Start()
        {
            // Starts in Unknown when the determiner reports activity on the instrument without a
            // forced reset, and otherwise starts in Off, whose entry action then runs.
            var state = this.unknownStateDeterminer.ShouldStartInUnknownState ? 
                        TemperatureControlState.Unknown : TemperatureControlState.Off;

            // Previous and next state are given the same value because no earlier state exists.
            this.GoToNextState(new StateTransition(state, state));
        }

        /// <summary>
        /// TurnOff and the four commands below only forward to the current state, which decides
        /// which transition, if any, the command leads to.
        /// </summary>
        public void TurnOff()
        {
            this.CurrentState.TurnOff();
        }

        public void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            this.CurrentState.StartRamp(destinationSetpoint, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
        }

        public void Pause()
        {
            this.CurrentState.Pause();
        }

        public void Resume()
        {
            this.CurrentState.Resume();
        }

        public void Stop()
        {
            this.CurrentState.Stop();
        }

        public void GoToNextState(StateTransition stateTransition)
        {
            // Only transitions into Off take the lock on this controller; every other transition
            // changes state without it.
            if (stateTransition.NextState != TemperatureControlState.Off)
            {
                this.ChangeState(stateTransition);
                return;
            }

            // The heater range domain controller writes under this lock, so none of its ranges
            // lands after the Off state's range 0 and before the change to Off disables it.
            lock (this)
            {
                this.ChangeState(stateTransition);
            }
        }

        private void ChangeState(StateTransition stateTransition)
        {
            // Starts from the current state, so a NextState value missing from the switch re-runs
            // the current state's entry action and keeps that state.
            IState state = this.CurrentState;
            switch (stateTransition.NextState)
            {
                case TemperatureControlState.Unknown:
                    state = this.unknownState;
                    break;
                case TemperatureControlState.Off:
                    state = this.offState;
                    break;
                case TemperatureControlState.Ramping:
                    state = this.rampingState;
                    break;
                case TemperatureControlState.Paused:
                    state = this.pausedState;
                    break;
                case TemperatureControlState.Waiting:
                    state = this.waitingState;
                    break;
                case TemperatureControlState.Settling:
                    state = this.settlingState;
                    break;
                case TemperatureControlState.Settled:
                    state = this.settledState;
                    break;
            }

            // The entry action runs before CurrentState changes, so the old state is still current
            // while it runs. If it throws, the old state stays current and no event is raised.
            state.ExecuteEntryAction(stateTransition);
            this.CurrentState = state;
            // TemperatureSettled is raised only when Settled is entered with event data.
            // WaitingState.Stop, for example, goes to Settled without data, so only StateChanged
            // is raised.
            if (this.CurrentState == settledState && stateTransition.TemperatureSettledEventArgs != null)
            {
                this.OnTemperatureSettled(stateTransition.TemperatureSettledEventArgs);
            }

            // Direction comes from the loop's ramp controller; equal starting and destination
            // setpoints, such as 300 and 300, count as not ramping up.
            bool isRampingUp = this.rampController.StartingSetpoint < this.rampController.DestinationSetpoint;
            var stateChangedEventArgs = new StateChangedEventArgs(this.CurrentState.ControlState, isRampingUp, this.rampController.RampMode, this.rampController.DestinationSetpoint);
            this.OnStateChanged(stateChangedEventArgs);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the four detector handlers are removed; the state objects and tables are left to
        /// their owners. This needs SetKey to have run, since the detector fields are set there.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.sensorErrorDetector.SensorErrorDetected -= this.SensorErrorDetector_SensorErrorDetected;
                this.heaterErrorDetector.HeaterErrorDetected -= this.HeaterErrorDetector_HeaterErrorDetected;
                this.unexpectedHeaterOffDetector.UnexpectedHeaterOffDetected -= this.UnexpectedHeaterOffDetector_UnexpectedHeaterOffDetected; 
                this.heaterFullPowerDetector.HeaterFullPowerDetected -= this.HeaterFullPowerDetector_HeaterFullPowerDetected;

                this.disposed = true;
            }
        }
        
        protected virtual void OnTemperatureSettled(TemperatureSettledEventArgs e)
        {
            this.TemperatureSettled?.Invoke(this, e);
        }

        /// <summary>
        /// Events are raised synchronously on the calling thread, so StateChanged handlers run
        /// inside ChangeState, and within the lock when the new state is Off.
        /// </summary>
        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            this.StateChanged?.Invoke(this, e);
        }
        
        protected virtual void OnSensorErrorDetected(SensorErrorEventArgs e)
        {
            this.SensorErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterErrorDetected(HeaterErrorEventArgs e)
        {
            this.HeaterErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnUnexpectedHeaterOffDetected(UnexpectedHeaterOffEventArgs e)
        {
            this.UnexpectedHeaterOffDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterFullPowerDetected(HeaterFullPowerEventArgs e)
        {
            this.HeaterFullPowerDetected?.Invoke(this, e);
        }

        /// <summary>
        /// Sensor errors, heater errors and unexpected heater-off each turn the heater off only
        /// while a controlling state is current, and then pass the event on. In any other state
        /// only the event is raised.
        /// </summary>
        private void SensorErrorDetector_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            if (this.CurrentState.ControlState.IsControlling())
            {
                // TurnOff goes through the current state; the Unknown and Waiting states shown
                // here answer it with a transition to Off, which takes the lock.
                this.TurnOff();
            }

            this.OnSensorErrorDetected(e);
        }

        private void HeaterErrorDetector_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            if (this.CurrentState.ControlState.IsControlling())
            {
                this.TurnOff();
            }

            this.OnHeaterErrorDetected(e);
        }

        private void UnexpectedHeaterOffDetector_UnexpectedHeaterOffDetected(object sender, UnexpectedHeaterOffEventArgs e)
        {
            if (this.CurrentState.ControlState.IsControlling())
            {
                this.TurnOff();
            }

            this.OnUnexpectedHeaterOffDetected(e);
        }

        /// <summary>
        /// Unlike the other detector handlers, this one turns the heater off whatever the current
        /// state is.
        /// </summary>
        private void HeaterFullPowerDetector_HeaterFullPowerDetected(object sender, HeaterFullPowerEventArgs e)
        {
            // Force shutdown.
            this.TurnOff();

            // Generate alarm.
            this.OnHeaterFullPowerDetected(e);
        }
    }
}
