/*
 * Validates an Output's settings and writes one combined setup command for it. Initialize stores
 * the output, then checks the channel, the heater limits for channels 1 and 2, and the units. Any
 * ArgumentException raised during these checks becomes an InvalidInstrumentConfigurationException,
 * and in that case nothing is written. Otherwise it sends either an HTRSET heater command or an
 * ANALOG command, joined by ';' to a MOUT that sets manual output to zero.
 */
namespace PrisaDex.PrisaDex336
{
    using System;
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using static System.FormattableString;

    /// <summary>
    /// Sets up an Output object and sends the corresponding settings.
    /// </summary>
    public class OutputInitializer : IOutputInitializer
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly INumberRangeValidator numberRangeValidator;
        private readonly ILogger logger;

        /// <summary>
        /// Holds the output being initialized for the private builders; each Initialize call
        /// overwrites it.
        /// </summary>
        private Output output;

        /// <summary>
        /// Creates new PrisaDex.PrisaDex336.OutputInitializer instance.
        /// </summary>
        /// <param name="communicator">Communicator used to communicate with PrisaDex 336 device.</param>
        /// <param name="outputChannelValidator"></param>
        /// <param name="numberRangeValidator"></param>
        /// <param name="logger">PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger used to write logs.</param>
        public OutputInitializer(
            ICommunicator communicator,
            IOutputChannelValidator outputChannelValidator,
            INumberRangeValidator numberRangeValidator,
            ILogger logger)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.numberRangeValidator = numberRangeValidator;
            this.logger = logger;
        }

        /// <summary>
        /// Initializes a PrisaDex.PrisaDex336.Output object and sends the corresponding settings.
        /// </summary>
        /// <param name="outputToInitialize">PrisaDex.PrisaDex336.Output to be initialized</param>
        /// <exception cref="InvalidInstrumentConfigurationException">
        /// Throws in terms of:
        ///     Invalid heater power (valid range 1 ~ 100)
        ///     Invalid heater resistance (valid range 10 ~ 100)
        ///     Invalid heater units.
        /// </exception>
        public void Initialize(Output outputToInitialize)
        {
            output = outputToInitialize;
            // Validation runs before the write, so an invalid configuration sends nothing to the
            // device.
            this.ValidateAndThrowIfInvalid();

            this.communicator.Write(this.BuildInitializationCommand());
        }

        private void ValidateAndThrowIfInvalid()
        {
            try
            {
                // The channel validator throws ArgumentOutOfRangeException, which derives from
                // ArgumentException, so the catch below wraps it too.
                this.outputChannelValidator.ThrowIfInvalid(this.output.Channel);

                if (this.output.Channel == "1" || this.output.Channel == "2")
                {
                    // Power and resistance limits are checked only for heater channels 1 and 2;
                    // outputs 3 and 4 ignore both, since BuildAnalogCommand does not use them.
                    this.numberRangeValidator.ThrowIfOutOfRange(this.output.HeaterPower, 1d, 100d, "HeaterPower");
                    this.numberRangeValidator.ThrowIfOutOfRange(this.output.HeaterResistance, 10d, 100d, "HeaterResistance");
                }

                this.ValidateOutputUnitsAndThrowIfInvalid();
            }
            catch (ArgumentException exception)
            {
                string errorMessage = "Invalid Output configuration on '" + exception.ParamName + "'.";

                this.logger.Error(errorMessage);
                throw new InvalidInstrumentConfigurationException("PrisaDex336", errorMessage, exception);
            }
        }

        private void ValidateOutputUnitsAndThrowIfInvalid()
        {
            try
            {
                // Enum.Parse here is case-sensitive. An unknown name throws ArgumentException,
                // which goes straight to the outer catch; only an OverflowException, from a
                // numeric string too large for the enum, is rewrapped under the name OutputUnits.
                this.ParseOutputUnits();
            }
            catch (OverflowException exception)
            {
                string errorMessage =
                    "OutputUnits parameter (" + output.OutputUnits + ") must be either "
                    + $"'{HeaterOutputUnits.Current}' or '{HeaterOutputUnits.Power}'";

                this.logger.Error(errorMessage);
                throw new ArgumentException(errorMessage, "OutputUnits", exception);
            }
        }

        private HeaterOutputUnits ParseOutputUnits()
        {
            // Called again by BuildHeaterSettingCommand to get the numeric units; the first call
            // serves only as validation.
            return (HeaterOutputUnits)Enum.Parse(typeof(HeaterOutputUnits), this.output.OutputUnits);
        }

        private string BuildInitializationCommand()
        {
            string commandToSend;

            if (this.output.Channel == "1" || this.output.Channel == "2")
            {
                commandToSend = this.BuildHeaterSettingCommand();
            }
            else
            {
                commandToSend = this.BuildAnalogCommand();
            }

            // Every setup command ends with a manual output of 0, for example "...;MOUT 1,0.000".
            commandToSend += ";" + this.BuildManualOutputCommand(0d);

            return commandToSend;
        }

        private string BuildHeaterSettingCommand()
        {
            // A resistance below 50 gives setting 1; 50 and above gives setting 2.
            int heaterResistanceSetting = output.HeaterResistance < 50 ? 1 : 2;
            // With HeaterPower 25 and HeaterResistance 25: sqrt(25/25) = 1.0, 50/25 = 2.0, min =
            // 1.0, below channel 1's cap of 2, so 1.000 is sent with resistance setting 1.
            double maximumPowerLimit = Math.Sqrt(output.HeaterPower / output.HeaterResistance);
            double maximumCurrentLimit = 50d / output.HeaterResistance;
            double selectedPower = Math.Min(maximumPowerLimit, maximumCurrentLimit);
            // The value is capped at 2 for channel 1 and at 1.414 for any other heater channel.
            double outputRange = output.Channel == "1" ? 2d : 1.414;
            selectedPower = Math.Min(selectedPower, outputRange);
            int heaterOutputUnits = (int)this.ParseOutputUnits();

            // The 0 is the fixed third field. The current is sent with 3 decimals after a point
            // whatever the culture, for example "HTRSET 1,2,0,1.000,1".
            string command = $"HTRSET {output.Channel},{heaterResistanceSetting},{0},";
            command += Invariant($"{selectedPower:F3},{heaterOutputUnits}");

            return command;
        }

        private string BuildAnalogCommand()
        {
            // For example, channel 3 gives "ANALOG 3,0,1,1,0," followed by IsBipolar in SCPI form.
            return "ANALOG " + this.output.Channel + ",0,1,1,0," + output.IsBipolar.ToScpi();
        }

        private string BuildManualOutputCommand(double percent)
        {
            // Formatted with the invariant culture and 3 decimals, so 0d is always written as
            // "0.000".
            return Invariant($"MOUT {this.output.Channel},{percent:F3}");
        }
    }
}
