/*
 * Base for controllers that pick a domain from a table as a loop's temperature changes. Start
 * subscribes to the monitor, and each update is passed to the derived
 * TemperatureMeasurementsUpdating. The assigned state controller's changes set IsEnabled, record
 * the destination when ramping begins, and reset the table's current domain when control is
 * enabled or a ramp starts. A table must therefore be assigned before a state change enables
 * control. Every table assignment is timestamped for readers of TimestampWhenDomainTableIsChanged.
 */
namespace PrisaDex.DomainControllers
{
    using System;
    using System.ComponentModel;

    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using PrisaDex.StateMachines;
    using PrisaDex.TemperatureMonitor;

    using MCSPlatformCommon.Drivers;

    public abstract class DomainController<T> : IDomainController<T>
        where T : Domain, new()
    {
        /// <summary>
        /// Half-width of the band around the destination that IsCloseToDestination tests.
        /// </summary>
        private readonly double minimum1XDegrees;

        private readonly IMonitor monitor;

        private readonly ITimestamp timestamp;

        private IStateController stateController;

        private DomainTable<T> domainTable;

        /// <summary>
        /// Updated only on a change to Ramping; it is zero until the first ramp.
        /// </summary>
        private double destinationSetpoint;

        private bool disposed;

        protected DomainController(ITemperatureControllerConfiguration temperatureControllerConfiguration, IMonitor monitor, ITimestamp timestamp)
        {
            this.minimum1XDegrees = temperatureControllerConfiguration.Minimum1XDegrees;
            this.monitor = monitor;
            this.timestamp = timestamp;
        }

        public DomainTable<T> DomainTable
        {
            get
            {
                return domainTable;
            }

            set
            {
                // Stamped on every assignment, even when the same table is assigned again.
                TimestampWhenDomainTableIsChanged = timestamp.SystemTimestamp;
                domainTable = value;
            }
        }

        public IStateController StateController
        {
            get
            {
                return stateController;
            }

            set
            {
                this.stateController = value;
                // Subscribes on assignment, so state changes begin driving IsEnabled from this
                // point.
                this.stateController.StateChanged += StateController_StateChanged;
            }
        }

        public DateTime TimestampWhenDomainTableIsChanged { get; private set; }

        /// <summary>
        /// False until a state change enables control; derived handlers return early while it is
        /// false.
        /// </summary>
        protected bool IsEnabled { get; private set; }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            this.monitor.TemperatureMeasurementsUpdating += Monitor_TemperatureMeasurementsUpdating;
        }

        public void Stop()
        {
            // Cleared before unsubscribing, so a handler already in progress sees control as
            // disabled.
            IsEnabled = false;

            this.monitor.TemperatureMeasurementsUpdating -= Monitor_TemperatureMeasurementsUpdating;
        }

        public void SetCurrentDomain(double setpoint)
        {
            this.DomainTable.SetCurrentDomain(setpoint);
        }

        public T GetCurrentDomain()
        {
            // Returns null when no table has been assigned; GetDomain and SetCurrentDomain have no
            // such check.
            return DomainTable?.CurrentDomain;
        }

        public T GetDomain(double setpoint)
        {
            return DomainTable.GetDomain(setpoint);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Stop unsubscribes from the monitor, so no update reaches a disposed controller.
                Stop();
                disposed = true;
            }
        }

        protected abstract void TemperatureMeasurementsUpdating(TemperatureControllerMeasurement temperatureControllerMeasurement);

        protected virtual void RampingInitiated(StateChangedEventArgs e)
        {
        }

        protected bool IsCloseToDestination(double kelvin)
        {
            // Open interval. Example: destination 300 and minimum 5 give true for 295 < k < 305,
            // while exactly 295 or 305 gives false.
            return (destinationSetpoint - minimum1XDegrees) < kelvin && kelvin < destinationSetpoint + minimum1XDegrees;
        }

        private void Monitor_TemperatureMeasurementsUpdating(object sender, TemperatureControllerMeasurementEventArgs e)
        {
            TemperatureMeasurementsUpdating(e.TemperatureControllerMeasurement);
        }

        private void StateController_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Earlier value kept so that a change from disabled to enabled can be detected after
            // the switch.
            bool enabled = IsEnabled;
            bool initiatedRamp = false;
            switch (e.ControlState)
            {
                case TemperatureControlState.Off:
                case TemperatureControlState.Unknown:
                    IsEnabled = false;
                    break;
                case TemperatureControlState.Ramping:
                    // Recorded before RampingInitiated, so the override and later
                    // IsCloseToDestination checks see the new destination.
                    destinationSetpoint = e.DestinationSetpoint;
                    RampingInitiated(e);
                    initiatedRamp = true;
                    IsEnabled = true;
                    break;
                case TemperatureControlState.Waiting:
                case TemperatureControlState.Settling:
                case TemperatureControlState.Settled:
                case TemperatureControlState.Paused:
                    IsEnabled = true;
                    break;
                default:
                    // Throws on values not listed here, leaving IsEnabled unchanged.
                    throw new InvalidEnumArgumentException(nameof(e.ControlState), (int)e.ControlState, typeof(TemperatureControlState));
            }
            // && binds tighter than ||, so the reset happens on a change from disabled to enabled,
            // or on any ramp start even while already enabled. It runs after RampingInitiated and
            // acts on the table that override assigned.
            if (IsEnabled && !enabled || initiatedRamp)
            {
                DomainTable.ResetCurrentDomain();
            }
        }
    }
}
