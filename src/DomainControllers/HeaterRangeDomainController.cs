/*
 * Switches a loop's heater output range as the setpoint or reading crosses domain boundaries. When
 * a ramp starts, it picks the ascending or descending table, places the current domain at the last
 * setpoint or reading, and sends that domain's fast or normal range. Each monitor update first
 * caches the reading and setpoint. While control is enabled, it then works under a lock on the
 * state controller: it drops a fast ramp to normal near the destination, and sends a new range
 * when the domain changes. The constructor subscribes before SetKey supplies the key, units and
 * channel that the handler uses.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using PrisaDex.StateMachines;
    using PrisaDex.TemperatureMonitor;

    public class HeaterRangeDomainController : DomainController<HeaterRangeDomain>, IHeaterRangeDomainController, IRequiresKey
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        private readonly IRangeCommand rangeCommand;

        private readonly bool useTemperatureReadingForDomainBoundaries;

        /// <summary>
        /// Chooses whether a ramp starts from the cached setpoint or from the cached reading.
        /// </summary>
        private readonly bool startRampFromCurrentSetpoint;

        private string loopKey;

        private Loop loop;

        private TemperatureUnits preferredUnits;

        private string outputChannel;

        private TemperatureRampMode rampMode;

        /// <summary>
        /// Both cached values are in SI and are refreshed even while disabled, so a ramp start uses
        /// the latest update.
        /// </summary>
        private double currentTemperature;

        private double currentSetpoint;

        /// <summary>
        /// Set at the end of one update and read at the start of the next, so it takes effect one
        /// update later.
        /// </summary>
        private bool forceSetpointDomainBoundary;

        public HeaterRangeDomainController(ITemperatureControllerConfiguration temperatureControllerConfiguration, IRangeCommand rangeCommand, IMonitor monitor, ITimestamp timestamp)
            : base(temperatureControllerConfiguration, monitor, timestamp)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.rangeCommand = rangeCommand;
            useTemperatureReadingForDomainBoundaries = temperatureControllerConfiguration.UseTemperatureReadingForDomainBoundaries;
            startRampFromCurrentSetpoint = temperatureControllerConfiguration.StartRampFromCurrentSetpoint;
            this.Start();
        }

        public void SetKey(string key)
        {
            loopKey = key;
            loop = temperatureControllerConfiguration.Loops[loopKey];
            preferredUnits = loop.Input.PreferredUnits;
            outputChannel = loop.Output.Channel;
        }

        protected override void RampingInitiated(StateChangedEventArgs e)
        {
            rampMode = e.TemperatureRampMode;
            // Assigning through DomainTable refreshes TimestampWhenDomainTableIsChanged.
            DomainTable = e.IsAscending ? loop.AscendingHeaterRangeDomainTable : loop.DescendingHeaterRangeDomainTable;

            var currentDomainSetpoint = startRampFromCurrentSetpoint ? currentSetpoint : currentTemperature;
            SetCurrentDomain(currentDomainSetpoint);

            var heaterDomain = DomainTable.GetDomain(currentDomainSetpoint);
            // A fast ramp starts on the domain's fast mode range, a normal one on its own range.
            rangeCommand.SetOutputRange(outputChannel, rampMode == TemperatureRampMode.Fast ? heaterDomain.FastModeHeaterRange : heaterDomain.HeaterRange);
        }

        protected override void TemperatureMeasurementsUpdating(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            var inputMeasurement = temperatureControllerMeasurement.LoopMeasurements[loopKey].InputMeasurement;
            var outputMeasurement = temperatureControllerMeasurement.LoopMeasurements[loopKey].OutputMeasurement;
            currentTemperature = preferredUnits.ConvertToSi(inputMeasurement.TemperatureInPreferredUnits);
            currentSetpoint = preferredUnits.ConvertToSi(outputMeasurement.SetpointInPreferredUnits);
            if (!IsEnabled)
            {
                return;
            }

            // A change to Off holds the state controller's lock from the Off state's range 0 until
            // this controller is disabled, so a range is decided and written under that lock.
            lock (StateController)
            {
                // Checked again after the lock is taken, because a change to Off can disable
                // control while this update waits for it.
                if (!IsEnabled)
                {
                    return;
                }

                var setpointInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].OutputMeasurement.SetpointInPreferredUnits);
                var temperatureInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].InputMeasurement.TemperatureInPreferredUnits);

                var kelvin = useTemperatureReadingForDomainBoundaries ? temperatureInKelvin : setpointInKelvin;
                // When both the setpoint and the reading were near the destination on the previous
                // update, the setpoint decides the domain, whatever the configuration says.
                if (forceSetpointDomainBoundary)
                {
                    kelvin = setpointInKelvin;
                }

                // Runs before the domain check, so once a fast ramp is dropped here the check
                // below sends normal ranges.
                ChangeToNormalModeHeaterRangeWhenCloseToDestination(kelvin);
                ChangeToSetpointBoundaryWhenCloseToDestination(setpointInKelvin, temperatureInKelvin);
                if (DomainTable.IsOnNewDomain(kelvin, out var heaterRangeDomain))
                {
                    int heaterRange = rampMode == TemperatureRampMode.Fast ? heaterRangeDomain.FastModeHeaterRange : heaterRangeDomain.HeaterRange;
                    rangeCommand.SetOutputRange(outputChannel, heaterRange);
                }
            }
        }

        private void ChangeToNormalModeHeaterRangeWhenCloseToDestination(double kelvin)
        {
            // Fires once per ramp: after it sets Normal, it stays idle until RampingInitiated sets
            // the mode again.
            if (rampMode != TemperatureRampMode.Fast || !IsCloseToDestination(kelvin))
            {
                return;
            }

            SetCurrentDomain(kelvin);
            var heaterDomain = GetCurrentDomain();
            rangeCommand.SetOutputRange(outputChannel, heaterDomain.HeaterRange);
            rampMode = TemperatureRampMode.Normal;
        }

        private void ChangeToSetpointBoundaryWhenCloseToDestination(double setpoint, double reading)
        {
            // Both values must lie in the band. Example: destination 300 and minimum 5 with
            // setpoint 299 and reading 306 give false.
            forceSetpointDomainBoundary = IsCloseToDestination(setpoint) && IsCloseToDestination(reading);
        }
    }
}
