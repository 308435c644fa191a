/*
 * Holds a loop in a timed wait and then moves it to Settling. On entry it takes the target and
 * ramp mode from the transition and looks up the wait time for that setpoint in the loop's settle
 * criteria, using the fast-mode value in Fast mode. It then starts a stopwatch and arms a
 * one-second timer, and each timer tick either re-arms the timer or makes the transition. TurnOff,
 * StartRamp, Pause and Stop each stop the timer and set isStopped before leaving, so a tick that
 * arrives afterwards does nothing. SetKey must run before the first entry.
 */
using PrisaDex.DomainControllers;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Drivers;
using System;
using System.Diagnostics;

namespace PrisaDex.StateMachines
{
    public class WaitingState : State, IWaitingState, IRequiresKey
    {
        /// <summary>
        /// Floor for the wait left after a pause, so a resume past the full wait still takes one
        /// more tick before Settling.
        /// </summary>
        private const double MinimumWaitTimeInSeconds = 0.001;
        private readonly IThreadingTimerScheduler timerScheduler;
        private readonly Loops loops;
        private SettleCriteriaDomainTable settleCriteriaDomainTable;
        private double setpoint;
        private TemperatureRampMode temperatureRampMode;
        private double rampRateInDegreesPerMinute;
        /// <summary>
        /// Target measured from the stopwatch's start, not from the latest entry; after a pause it
        /// includes the time already spent.
        /// </summary>
        private double waitTimeInSeconds;
        /// <summary>
        /// Created on a fresh entry and kept running through a pause, so the paused span counts
        /// toward the wait.
        /// </summary>
        private Stopwatch waitTimerStopwatch;
        private bool isStopped;
        private bool disposed;
        private const int TimerCheckIntervalMilliseconds = 1000; // 1 second.

        public WaitingState(ITemperatureControllerConfiguration temperatureControllerConfiguration, IThreadingTimerScheduler timerScheduler)
        {
            this.loops = temperatureControllerConfiguration.Loops;
            this.timerScheduler = timerScheduler;
            this.timerScheduler.TimerElapsed += this.TimerScheduler_TimerElapsed;
            this.ControlState = TemperatureControlState.Waiting;
        }

        public void SetKey(string key)
        {
            // The entry action reads this table, so it must be set for the loop before the state
            // is first entered.
            this.settleCriteriaDomainTable = this.loops[key].SettleCriteriaDomainTable;
        }

        public override void ExecuteEntryAction(StateTransition stateTransition)
        {
            this.setpoint = stateTransition.Setpoint;
            this.temperatureRampMode = stateTransition.RampMode;
            this.rampRateInDegreesPerMinute = stateTransition.RampRateInDegreesPerMinute;
            // For example, in Fast mode a setpoint that falls in a domain with
            // FastModeWaitTimeInSeconds 30 gives a 30 s wait; other modes use WaitTimeInSeconds.
            this.waitTimeInSeconds = this.temperatureRampMode == TemperatureRampMode.Fast ?
                                     this.settleCriteriaDomainTable.GetDomain(this.setpoint).FastModeWaitTimeInSeconds :
                                     this.settleCriteriaDomainTable.GetDomain(this.setpoint).WaitTimeInSeconds;
            
            if (stateTransition.PreviousState == TemperatureControlState.Paused)
            {
                // The stopwatch runs on from the first entry, and the time spent paused also
                // counts as elapsed; what is left is added to the elapsed time, so the ticks,
                // which read the same stopwatch, do not count it twice.
                var elapsed = this.waitTimerStopwatch.Elapsed.TotalSeconds;
                // Example: a 60 s wait resumed at 50 s elapsed gives wait 10, so the target stays
                // 60. Resumed at 75 s, it gives wait -15, so the target becomes 75.001 and the
                // next tick moves on.
                var wait = this.waitTimeInSeconds - elapsed;
                this.waitTimeInSeconds = elapsed + Math.Max(wait, WaitingState.MinimumWaitTimeInSeconds);
            }
            else
            {
                this.waitTimerStopwatch = Stopwatch.StartNew();
            }
            
            // Cleared before arming so that ticks from the new timer are acted on.
            this.isStopped = false;
            // Each tick that finds the wait unfinished arms the timer again, so one check runs per
            // second until the wait is over.
            this.timerScheduler.StartTimer(TimerCheckIntervalMilliseconds);
        }

        public override void TurnOff()
        {
            // The timer is stopped and isStopped set before the transition, so a tick arriving
            // during the exit returns early instead of also moving to Settling.
            this.timerScheduler.StopTimer();
            this.isStopped = true;
            this.StateController.GoToNextState(new StateTransition(TemperatureControlState.Waiting, TemperatureControlState.Off));
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRate, bool isDataAcquisitionInProgress)
        {
            this.timerScheduler.StopTimer();
            this.isStopped = true;
            var stateTransition = new StateTransition(TemperatureControlState.Waiting, TemperatureControlState.Ramping,
                                  destinationSetpoint, rampMode, rampRate, isDataAcquisitionInProgress);
            this.StateController.GoToNextState(stateTransition);
        }

        public override void Pause()
        {
            this.timerScheduler.StopTimer();
            this.isStopped = true;
            // Pause passes the current target, mode and rate along in the transition; Stop and
            // TurnOff pass none.
            this.StateController.GoToNextState(new StateTransition(TemperatureControlState.Waiting, TemperatureControlState.Paused, this.setpoint,
                                               this.temperatureRampMode, this.rampRateInDegreesPerMinute));
        }

        public override void Stop()
        {
            this.timerScheduler.StopTimer();
            this.isStopped = true;
            // Goes straight to Settled without settled-event data, so StateController raises
            // StateChanged but not TemperatureSettled.
            this.StateController.GoToNextState(new StateTransition(TemperatureControlState.Waiting, TemperatureControlState.Settled));
        }

        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // The timer scheduler is disposed here as well, so this state owns it and it must
                // not be shared.
                this.timerScheduler.StopTimer();
                this.timerScheduler.TimerElapsed -= this.TimerScheduler_TimerElapsed;
                this.timerScheduler.Dispose();
                this.disposed = true;
            }
        }

        private void TimerScheduler_TimerElapsed(object sender, TimerElapsedEventArgs e)
        {
            if (this.isStopped)
            {
                return;
            }

            // Compared against the whole stopwatch time, which after a pause includes the paused
            // span that the entry action already added to the target.
            if (this.waitTimerStopwatch.Elapsed < TimeSpan.FromSeconds(this.waitTimeInSeconds))
            {
                this.timerScheduler.StartTimer(WaitingState.TimerCheckIntervalMilliseconds);
                return;
            }

            // The target, mode and rate are forwarded so that Settling receives the same setpoint
            // this wait was computed for.
            var stateTransition = new StateTransition(TemperatureControlState.Waiting, TemperatureControlState.Settling,
                                                      this.setpoint, this.temperatureRampMode, this.rampRateInDegreesPerMinute);
            this.StateController.GoToNextState(stateTransition);
        }
    }
}
