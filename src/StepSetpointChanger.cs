/*
 * Applies a new setpoint to a loop's output channel as a step. It turns the channel's ramp off,
 * waits, and confirms by query that ramping stopped. It then writes the setpoint, waits again and
 * confirms the read-back value. A failed check at either stage is logged as fatal and thrown as an
 * InstrumentCommunicationException, so the setpoint is not written while the ramp query still
 * reports on.
 */
using MCSPlatformCommon.Communicators;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using System;
using System.Threading;

namespace PrisaDex
{
    public class StepSetpointChanger : IStepSetpointChanger
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IRampCommand rampCommand;
        private readonly IRampQuery rampQuery;
        private readonly ISetpointCommand setpointCommand;
        private readonly ISetpointQuery setpointQuery;
        private readonly IWaiter waiter;
        private readonly ILogger logger;

        /// <summary>
        /// Per-call state read by the private steps; each ChangeSetpoint overwrites it.
        /// </summary>
        private string key;
        private double setpointInPreferredUnits;

        public StepSetpointChanger(
            ITemperatureControllerConfiguration temperatureControllerConfiguration, 
            IRampCommand rampCommand, 
            IRampQuery rampQuery, 
            ISetpointCommand setpointCommand, 
            ISetpointQuery setpointQuery, 
            IWaiter waiter, 
            ILogger logger)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.rampCommand = rampCommand;
            this.rampQuery = rampQuery;
            this.setpointCommand = setpointCommand;
            this.setpointQuery = setpointQuery;
            this.waiter = waiter;
            this.logger = logger;
        }

        public void ChangeSetpoint(string keyIn, double setpoint, TemperatureUnits preferredUnits)
        {
            key = keyIn;
            // The incoming setpoint is in kelvin and is converted once to the preferred units that
            // both the write and the read-back check use.
            setpointInPreferredUnits = TemperatureUnits.Kelvin.ConvertTo(preferredUnits, setpoint);

            var outputChannel = temperatureControllerConfiguration.Loops[key].Output.Channel;

            // Stopping the ramp first means the setpoint is written only after the ramp query
            // reports it off.
            StopRamp(outputChannel);
            StepChangeSetpoint(outputChannel);
        }

        private void StopRamp(string outputChannel)
        {
            rampCommand.SetRamp(outputChannel, OnOff.Off, 0);

            // CancellationToken.None means this fixed wait cannot be cut short by a token; the
            // same configured wait follows the setpoint write.
            waiter.WaitUntilWaitTimeElapsed(temperatureControllerConfiguration.StepChangeSetpointWaitTime, CancellationToken.None, null);

            ThrowIfRampNotStopped(outputChannel);
        }

        private void ThrowIfRampNotStopped(string outputChannel)
        {
            var rampState = rampQuery.QueryRamp(outputChannel);
            if (rampState.OnOff == OnOff.On)
            {
                var error = "StopRamp() failed.";
                logger.Fatal(error);
                throw new InstrumentCommunicationException("PrisaDex336", error);
            }
        }

        private void StepChangeSetpoint(string outputChannel)
        {
            setpointCommand.SetSetpoint(outputChannel, setpointInPreferredUnits);

            waiter.WaitUntilWaitTimeElapsed(temperatureControllerConfiguration.StepChangeSetpointWaitTime, CancellationToken.None, null);

            ThrowIfSetpointNotSet(outputChannel);
        }

        private void ThrowIfSetpointNotSet(string outputChannel)
        {
            var setpoint = setpointQuery.QuerySetpoint(outputChannel);
            // The tolerance is 0.1 in preferred units: after sending 77.35, a read-back of 77.4
            // passes but 77.5 throws.
            if(Math.Abs(setpoint - setpointInPreferredUnits) > 0.1)
            {
                var error = $"{nameof(StepChangeSetpoint)}() failed; Setpoint sent = {setpointInPreferredUnits}, queried = {setpoint}.";
                logger.Fatal(error);
                throw new InstrumentCommunicationException("PrisaDex336", error);
            }
        }
    }
}
