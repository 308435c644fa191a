/*
 * Holds one temperature control loop's saved configuration: input, output, setpoint limits and
 * seven domain tables. It passes control commands on to an IStateController and raises that
 * controller's events again as its own. Start must run first, because StateController is null
 * until then and every command and ControlState read goes through it. Each of the six controller
 * events is sent back out through an On method with this Loop as the sender, and Dispose removes
 * those subscriptions. Copy, Equals and GetHashCode cover only the configuration members, never
 * the controller or event subscribers.
 */
using System;
using System.Runtime.Serialization;
using PrisaDex.DomainControllers;
using PrisaDex.Errors;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.StateMachines;
using MCSPlatformCommon.Drivers;

namespace PrisaDex
{
    /// <summary>
    /// The empty namespace keeps serialized element names unqualified. Only [DataMember] members
    /// are written, so InputToDetectSettle, SetpointToDetectSettle and StateController come back as
    /// null or 0 after deserialization.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Loop : ILoop, IDisposable, IEquatable<Loop>
    {
        /// <summary>
        /// Set only on the disposing path, so a second Dispose() call returns at once instead of
        /// unsubscribing again.
        /// </summary>
        private bool disposed;
        [DataMember] public Input Input { get; set; }
        [DataMember] public Output Output { get; set; }

        /// <summary>
        /// Equals compares both setpoint limits through MathHelper.AreEqual with an argument of 5
        /// rather than exact ==, while GetHashCode hashes the exact value.
        /// </summary>
        [DataMember] public double MaximumSetpointInPreferredUnits { get; set; }

        [DataMember] public double MinimumSetpointInPreferredUnits { get; set; }

        [DataMember] public PidDomainTable PidDomainTable { get; set; }
        [DataMember] public HeaterRangeDomainTable AscendingHeaterRangeDomainTable { get; set; }

        [DataMember] public HeaterRangeDomainTable DescendingHeaterRangeDomainTable { get; set; }

        [DataMember] public RampRateDomainTable AscendingRampRateDomainTable { get; set; }

        [DataMember] public RampRateDomainTable DescendingRampRateDomainTable { get; set; }

        [DataMember] public SetpointOffsetDomainTable SetpointOffsetDomainTable { get; set; }

        [DataMember] public SettleCriteriaDomainTable SettleCriteriaDomainTable { get; set; }

        /// <summary>
        /// Not serialized, yet Copy, Equals and GetHashCode all include it, so two loops loaded
        /// from the same settings can differ only after runtime assignment.
        /// </summary>
        public string InputToDetectSettle { get; set; }

        public double SetpointToDetectSettle { get; set; }
        public IStateController StateController { get; private set; }

        /// <summary>
        /// Reads through the controller's current state object, so it is valid only after Start and
        /// reflects whatever state the controller last entered.
        /// </summary>
        public TemperatureControlState ControlState => StateController.CurrentState.ControlState;

        public event EventHandler<TemperatureSettledEventArgs> TemperatureSettled;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<SensorErrorEventArgs> SensorErrorDetected;
        public event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected;
        public event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;
        public event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;

        /// <summary>
        /// Subscribes to all six events before calling StateController.Start(), so any event the
        /// controller raises while starting already reaches this Loop's subscribers. The controller
        /// passed in is kept and used by every later command.
        /// </summary>
        public void Start(IStateController controller)
        {
            StateController = controller;
            StateController.TemperatureSettled += StateController_TemperatureSettled;
            StateController.StateChanged += StateController_StateChanged;
            StateController.SensorErrorDetected += StateController_SensorErrorDetected;
            StateController.HeaterErrorDetected += StateController_HeaterErrorDetected;
            StateController.UnexpectedHeaterOffDetected += StateController_UnexpectedHeaterOffDetected;
            StateController.HeaterFullPowerDetected += StateController_HeaterFullPowerDetected;
            StateController.Start();
        }

        /// <summary>
        /// TurnOff, Pause, Resume, Stop and StartRamp add no checks or state of their own. Each
        /// hands its call to the stored controller unchanged and in the caller's order.
        /// </summary>
        public void TurnOff()
        {
            StateController.TurnOff();
        }

        public void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode,
            double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            StateController.StartRamp(destinationSetpoint, rampMode, rampRateInDegreesPerMinute,
                isDataAcquisitionInProgress);
        }

        public void Pause()
        {
            StateController.Pause();
        }

        public void Resume()
        {
            StateController.Resume();
        }

        public void Stop()
        {
            StateController.Stop();
        }

        /// <summary>
        /// Writes the controller's current state into the caller's measurement object, so
        /// loopMeasurement must be non-null and Start must have run.
        /// </summary>
        public void UpdateControlStateInLoopMeasurement(LoopMeasurement loopMeasurement)
        {
            loopMeasurement.ControlState = ControlState;
        }

        /// <summary>
        /// Builds a deep copy by calling Copy on Input, Output and each table, and copies the
        /// scalars and string directly. Input, Output and all seven tables must be non-null. The
        /// copy has no StateController and no subscribers, so it must be started before commands or
        /// ControlState are used.
        /// </summary>
        public Loop Copy()
        {
            return new Loop
            {
                Input = Input.Copy(), Output = Output.Copy(),
                MaximumSetpointInPreferredUnits = MaximumSetpointInPreferredUnits, 
                MinimumSetpointInPreferredUnits = MinimumSetpointInPreferredUnits,
                PidDomainTable = PidDomainTable.Copy(),
                AscendingHeaterRangeDomainTable = AscendingHeaterRangeDomainTable.Copy(),
                DescendingHeaterRangeDomainTable = DescendingHeaterRangeDomainTable.Copy(),
                AscendingRampRateDomainTable = AscendingRampRateDomainTable.Copy(),
                DescendingRampRateDomainTable = DescendingRampRateDomainTable.Copy(),
                SetpointOffsetDomainTable = SetpointOffsetDomainTable.Copy(),
                SettleCriteriaDomainTable = SettleCriteriaDomainTable.Copy(), InputToDetectSettle = InputToDetectSettle,
                SetpointToDetectSettle = SetpointToDetectSettle
            };
        }

        /// <summary>
        /// Checks run from cheapest to most costly: null, then same reference, then members in
        /// declaration order, stopping at the first mismatch. Doubles go through
        /// MathHelper.AreEqual with 5, and InputToDetectSettle uses string == (ordinal, null-safe).
        /// Input and the tables on this side must be non-null.
        /// </summary>
        public bool Equals(Loop other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Input.Equals(other.Input) && Output.Equals(other.Output) &&
                   MathHelper.AreEqual(MaximumSetpointInPreferredUnits, other.MaximumSetpointInPreferredUnits, 5) &&
                   MathHelper.AreEqual(MinimumSetpointInPreferredUnits, other.MinimumSetpointInPreferredUnits, 5) &&
                   PidDomainTable.Equals(other.PidDomainTable) &&
                   AscendingHeaterRangeDomainTable.Equals(other.AscendingHeaterRangeDomainTable) &&
                   DescendingHeaterRangeDomainTable.Equals(other.DescendingHeaterRangeDomainTable) &&
                   AscendingRampRateDomainTable.Equals(other.AscendingRampRateDomainTable) &&
                   DescendingRampRateDomainTable.Equals(other.DescendingRampRateDomainTable) &&
                   SetpointOffsetDomainTable.Equals(other.SetpointOffsetDomainTable) &&
                   SettleCriteriaDomainTable.Equals(other.SettleCriteriaDomainTable) &&
                   InputToDetectSettle == other.InputToDetectSettle &&
                   MathHelper.AreEqual(SetpointToDetectSettle, other.SetpointToDetectSettle, 5);
        }

        /// <summary>
        /// The exact GetType() comparison means an instance of a derived class never equals a plain
        /// Loop here, even when all members match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((Loop) obj);
        }

        /// <summary>
        /// Folds each member in with hash * 397 XOR memberHash. For example, a running value of 2
        /// and a next member hash of 5 give (2*397)^5 = 794^5 = 799. Null members add 0, and
        /// unchecked lets the multiplication wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Input != null ? Input.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Output != null ? Output.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MaximumSetpointInPreferredUnits.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumSetpointInPreferredUnits.GetHashCode();
                hashCode = (hashCode * 397) ^ (PidDomainTable != null ? PidDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (AscendingHeaterRangeDomainTable != null ? AscendingHeaterRangeDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (DescendingHeaterRangeDomainTable != null ? DescendingHeaterRangeDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (AscendingRampRateDomainTable != null ? AscendingRampRateDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (DescendingRampRateDomainTable != null ? DescendingRampRateDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (SetpointOffsetDomainTable != null ? SetpointOffsetDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (SettleCriteriaDomainTable != null ? SettleCriteriaDomainTable.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InputToDetectSettle != null ? InputToDetectSettle.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ SetpointToDetectSettle.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// SuppressFinalize follows the standard dispose pattern and tells the runtime no finalizer
        /// work remains for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only removes this Loop's handlers from the controller. It does not call Stop, TurnOff or
        /// Dispose on the controller, so the controller keeps its state. Without the
        /// unsubscription, the controller's event lists would keep this Loop reachable and keep
        /// forwarding to it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                if (StateController != null)
                {
                    StateController.TemperatureSettled -= StateController_TemperatureSettled;
                    StateController.StateChanged -= StateController_StateChanged;
                    StateController.SensorErrorDetected -= StateController_SensorErrorDetected;
                    StateController.HeaterErrorDetected -= StateController_HeaterErrorDetected;
                    StateController.UnexpectedHeaterOffDetected -= StateController_UnexpectedHeaterOffDetected;
                    StateController.HeaterFullPowerDetected -= StateController_HeaterFullPowerDetected;
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Each On method is protected virtual so a subclass can intercept an event. The ?. invoke
        /// raises it only when at least one handler is attached.
        /// </summary>
        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        protected virtual void OnTemperatureSettled(TemperatureSettledEventArgs e)
        {
            TemperatureSettled?.Invoke(this, e);
        }

        protected virtual void OnSensorErrorDetected(SensorErrorEventArgs e)
        {
            SensorErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterErrorDetected(HeaterErrorEventArgs e)
        {
            HeaterErrorDetected?.Invoke(this, e);
        }

        protected virtual void OnUnexpectedHeaterOffDetected(UnexpectedHeaterOffEventArgs e)
        {
            UnexpectedHeaterOffDetected?.Invoke(this, e);
        }

        protected virtual void OnHeaterFullPowerDetected(HeaterFullPowerEventArgs e)
        {
            HeaterFullPowerDetected?.Invoke(this, e);
        }

        /// <summary>
        /// The six private handlers drop the controller's sender and pass the same event args to
        /// the matching On method, so outside subscribers see this Loop as the sender.
        /// </summary>
        private void StateController_StateChanged(object sender, StateChangedEventArgs e)
        {
            OnStateChanged(e);
        }

        private void StateController_TemperatureSettled(object sender, TemperatureSettledEventArgs e)
        {
            OnTemperatureSettled(e);
        }

        private void StateController_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            OnSensorErrorDetected(e);
        }

        private void StateController_HeaterErrorDetected(object sender, HeaterErrorEventArgs e)
        {
            OnHeaterErrorDetected(e);
        }

        private void StateController_UnexpectedHeaterOffDetected(object sender, UnexpectedHeaterOffEventArgs e)
        {
            OnUnexpectedHeaterOffDetected(e);
        }

        private void StateController_HeaterFullPowerDetected(object sender, HeaterFullPowerEventArgs e)
        {
            OnHeaterFullPowerDetected(e);
        }

        // Created to handle when an object of this class is deserialized from older DriverSettings.config files
        // that do not have domains, yet
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // Runs after the serializer has set all data members, so the null checks that follow
            // see the final loaded values.
            CreateDefaultDomainsIfDeserializedObjectDoesNotHaveOnes();
        }

        /// <summary>
        /// Any table missing after loading becomes a new table holding exactly one
        /// default-constructed domain. A table that is present stays as loaded, even if empty.
        /// Input and Output get no defaults here, so they can still be null for Copy and Equals.
        /// </summary>
        private void CreateDefaultDomainsIfDeserializedObjectDoesNotHaveOnes()
        {
            if (PidDomainTable == null)
            {
                PidDomainTable = new PidDomainTable {new PidDomain()};
            }

            if (AscendingHeaterRangeDomainTable == null)
            {
                AscendingHeaterRangeDomainTable = new HeaterRangeDomainTable {new HeaterRangeDomain()};
            }

            if (DescendingHeaterRangeDomainTable == null)
            {
                DescendingHeaterRangeDomainTable = new HeaterRangeDomainTable {new HeaterRangeDomain()};
            }

            if (AscendingRampRateDomainTable == null)
            {
                AscendingRampRateDomainTable = new RampRateDomainTable {new RampRateDomain()};
            }

            if (DescendingRampRateDomainTable == null)
            {
                DescendingRampRateDomainTable = new RampRateDomainTable {new RampRateDomain()};
            }

            if (SetpointOffsetDomainTable == null)
            {
                SetpointOffsetDomainTable = new SetpointOffsetDomainTable {new SetpointOffsetDomain()};
            }

            if (SettleCriteriaDomainTable == null)
            {
                SettleCriteriaDomainTable = new SettleCriteriaDomainTable {new SettleCriteriaDomain()};
            }
        }
    }
}
