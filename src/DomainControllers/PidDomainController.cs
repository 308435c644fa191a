namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.Enums;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using PrisaDex.TemperatureMonitor;

    public class PidDomainController : DomainController<PidDomain>, IPidDomainController, IRequiresKey
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        private readonly IPidCommand pidCommand;

        private readonly bool useTemperatureReadingForDomainBoundaries;

        private string loopKey;

        private TemperatureUnits preferredUnits;

        private string outputChannel;

        private bool forceSetpointDomainBoundary;

        public PidDomainController(ITemperatureControllerConfiguration temperatureControllerConfiguration, IPidCommand pidCommand, IMonitor monitor, ITimestamp timestamp)
            : base(temperatureControllerConfiguration, monitor, timestamp)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.pidCommand = pidCommand;
            useTemperatureReadingForDomainBoundaries = temperatureControllerConfiguration.UseTemperatureReadingForDomainBoundaries;
            // Subscribes at construction; SetKey must supply loopKey before updates can be
            // handled.
            this.Start();
        }

        public void SetKey(string key)
        {
            loopKey = key;
            DomainTable = temperatureControllerConfiguration.Loops[loopKey].PidDomainTable;
            preferredUnits = temperatureControllerConfiguration.Loops[loopKey].Input.PreferredUnits;
            outputChannel = temperatureControllerConfiguration.Loops[loopKey].Output.Channel;
        }

        protected override void TemperatureMeasurementsUpdating(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            // Nothing is read or cached while disabled, unlike the heater range controller.
            if (!IsEnabled)
            {
                return;
            }

            var setpointInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].OutputMeasurement.SetpointInPreferredUnits);
            var temperatureInKelvin = preferredUnits.ConvertToSi(temperatureControllerMeasurement.LoopMeasurements[loopKey].InputMeasurement.TemperatureInPreferredUnits);

            var kelvin = useTemperatureReadingForDomainBoundaries ? temperatureInKelvin : setpointInKelvin;
            // The flag comes from the previous update, so the setpoint takes over one update after
            // both values enter the band.
            if (forceSetpointDomainBoundary)
            {
                kelvin = setpointInKelvin;
            }

            // Updated after kelvin is chosen and before the domain check, so it only affects the
            // next update.
            ChangeToSetpointBoundaryWhenCloseToDestination(setpointInKelvin, temperatureInKelvin);
            if (DomainTable.IsOnNewDomain(kelvin, out var pidDomain))
            {
                // Sent only when IsOnNewDomain reports a change, not on every update.
                pidCommand.SetPid(outputChannel, pidDomain.P, pidDomain.I, pidDomain.D);
            }
        }

        private void ChangeToSetpointBoundaryWhenCloseToDestination(double setpoint, double reading)
        {
            forceSetpointDomainBoundary = IsCloseToDestination(setpoint) && IsCloseToDestination(reading);
        }
    }
}
