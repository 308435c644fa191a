/*
 * Watches each temperature measurement for one loop and, when the value crosses into a new
 * ramp-rate domain, turns the instrument's ramp on at that domain's rate. SetKey must run before
 * measurements arrive, because it caches the loop's units, output channel and ascending and
 * descending tables from configuration. Whether the setpoint or the measured temperature picks the
 * domain is fixed at construction from configuration. The two Get methods convert a setpoint from
 * the loop's preferred units to kelvin and look it up in the matching table.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using PrisaDex.TemperatureMonitor;

    public class RampRateDomainController : DomainController<RampRateDomain>, IRampRateDomainController, IRequiresKey
    {
        #region Constructors and Destructors

        public RampRateDomainController(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            IRampCommand rampCommand,
            IMonitor monitor,
            ITimestamp timestamp)
            : base(temperatureControllerConfiguration, monitor, timestamp)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.rampCommand = rampCommand;

            // Read once here, so later changes to the configuration flag do not affect this
            // controller.
            this.useTemperatureReadingForDomainBoundaries =
                temperatureControllerConfiguration.UseTemperatureReadingForDomainBoundaries;
        }
        #endregion

        #region Fields

        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IRampCommand rampCommand;
        private readonly bool useTemperatureReadingForDomainBoundaries;

        private string loopKey;
        private TemperatureUnits preferredUnits;
        private string outputChannel;
        private RampRateDomainTable ascendingRampDomainTable;
        private RampRateDomainTable descendingRampDomainTable;
        #endregion

        #region Public Methods and Operators

        public void SetKey(string key)
        {
            this.loopKey = key;
            // Until SetKey runs, the table fields are null and the units hold the enum's default
            // value.
            this.preferredUnits = temperatureControllerConfiguration.Loops[loopKey].Input.PreferredUnits;
            this.outputChannel = temperatureControllerConfiguration.Loops[loopKey].Output.Channel;
            // Stores references to the configured tables, not copies, so changes made to those
            // table objects are seen here.
            this.ascendingRampDomainTable = temperatureControllerConfiguration.Loops[loopKey].AscendingRampRateDomainTable;
            this.descendingRampDomainTable = temperatureControllerConfiguration.Loops[loopKey].DescendingRampRateDomainTable;
        }

        public RampRateDomain GetAscendingRampDomain(double setpointInPreferredUnits)
        {
            // Table boundaries are in kelvin, so the setpoint is converted to SI before the
            // lookup.
            var setpointInKelvin = preferredUnits.ConvertToSi(setpointInPreferredUnits);
            return this.ascendingRampDomainTable.GetDomain(setpointInKelvin);
        }

        public RampRateDomain GetDescendingRampDomain(double setpointInPreferredUnits)
        {
            var setpointInKelvin = preferredUnits.ConvertToSi(setpointInPreferredUnits);
            return this.descendingRampDomainTable.GetDomain(setpointInKelvin);
        }
        #endregion

        #region Methods

        protected override void TemperatureMeasurementsUpdating(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            var setpointInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].OutputMeasurement.SetpointInPreferredUnits);
            var temperatureInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].InputMeasurement.TemperatureInPreferredUnits);

            // With the flag set, a reading of 80 K and a setpoint of 100 K select the domain for
            // 80 K.
            var kelvin = useTemperatureReadingForDomainBoundaries ? temperatureInKelvin : setpointInKelvin;
            
            // Uses the inherited DomainTable rather than the ascending or descending tables cached
            // above; the ramp command is sent only when IsOnNewDomain returns true, so a value
            // staying inside one domain sends nothing.
            if (DomainTable.IsOnNewDomain(kelvin, out RampRateDomain newDomain))
            {
                this.rampCommand.SetRamp(
                    this.outputChannel,
                    OnOff.On,
                    newDomain.DegreesPerMinute);
            }
        }
        #endregion
    }
}
