/*
 * Configures one sensor input. Initialize stores the input in a field that the helpers read. It
 * then validates every setting; this step sends a CRVHDR? query to get the curve's temperature
 * limit. Finally it writes one semicolon-joined command: INTYPE, INCRV, an optional INNAME, FILTER
 * and TLIMIT. DisableInputs writes an INTYPE with sensor type 0 for each given channel and writes
 * nothing for an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;

namespace PrisaDex.PrisaDex336
{
	public class InputInitializer : IInputInitializer
	{
		private readonly ICommunicator communicator;
		private readonly IInputChannelValidator inputChannelValidator;
		private readonly ISensorTypeValidator sensorTypeValidator;
		private readonly ISensorRangeValidator sensorRangeValidator;
		private readonly INumberRangeValidator numberRangeValidator;
		private readonly IEnumValueValidator<TemperatureUnits> temperatureUnitsValidator;
		private readonly ILogger logger;
		/// <summary>
		/// Overwritten by each Initialize call. The helpers read it instead of taking a parameter.
		/// </summary>
		private Input input;

		public InputInitializer(ICommunicator communicator,
			IInputChannelValidator inputChannelValidator,
			ISensorTypeValidator sensorTypeValidator,
			ISensorRangeValidator sensorRangeValidator,
			INumberRangeValidator numberRangeValidator,
			IEnumValueValidator<TemperatureUnits> temperatureUnitsValidator,
			ILogger logger)
		{
			this.communicator = communicator;
			this.inputChannelValidator = inputChannelValidator;
			this.sensorTypeValidator = sensorTypeValidator;
			this.sensorRangeValidator = sensorRangeValidator;
			this.numberRangeValidator = numberRangeValidator;
			this.temperatureUnitsValidator = temperatureUnitsValidator;
			this.logger = logger;
		}

		public void Initialize(Input inputToInitialize)
		{
			input = inputToInitialize;

			ValidateAndThrowIfInvalid();
			// Validation comes first, so an invalid configuration writes nothing. It may still
			// have queried the curve header.
			communicator.Write(BuildInitializationCommand());
		}

		public void DisableInputs(IList<string> inputs)
		{
			var command = BuildInTypeCommandsWithDisabledSensorType(inputs);
			if (!string.IsNullOrEmpty(command))
			{
				communicator.Write(command);
			}
		}

		private string BuildInTypeCommandsWithDisabledSensorType(IList<string> inputs)
		{
			// For example, A and B give "INTYPE A,0,0,0,0,1;INTYPE B,0,0,0,0,1" once the trailing
			// ';' is trimmed.
			var commands = inputs.Aggregate(string.Empty, (current, channel) =>
				current + $"INTYPE {channel},0,0,0,0,1;");

			return commands.TrimEnd(";".ToCharArray());
		}

		private void ThrowInstrumentCommunicationExceptionOnParseError(Exception ex, string response)
		{
			var msg = $"Parse error in CRVHDR? response '{response}'.";
			logger.Fatal(msg);
			throw new InstrumentCommunicationException(communicator.InstrumentSignature, msg, ex);
		}

		private void ValidateAndThrowIfInvalid()
		{
			try
			{
				inputChannelValidator.ThrowIfInvalid(input.Channel);
				sensorTypeValidator.ThrowIfInvalid(input.Channel, input.SensorType);
				temperatureUnitsValidator.ThrowIfInvalid(input.PreferredUnits);
				// The curve number is checked before GetCurveLimitInKelvin runs, so an
				// out-of-range curve is never queried.
				numberRangeValidator.ThrowIfOutOfRange(input.CurveNumber, 1, 59, nameof(input.CurveNumber));
				sensorRangeValidator.ThrowIfInvalid(input.SensorType, input.ManualRange);
				numberRangeValidator.ThrowIfOutOfRange(input.FilterPoints, 2, 64, nameof(input.FilterPoints));
				numberRangeValidator.ThrowIfOutOfRange(input.FilterWindow, 1, 10, nameof(input.FilterWindow));
				// The upper bound comes from the instrument, so this check sends CRVHDR? and must
				// come after the curve number check.
				numberRangeValidator.ThrowIfOutOfRange(input.ShutdownTemperature, 0, GetCurveLimitInKelvin(), nameof(input.ShutdownTemperature));
			}
			catch (InvalidEnumArgumentException ex)
			{
				logger.Error("Invalid Input configuration on 'PreferredUnits'.");
				throw new InvalidInstrumentConfigurationException("PrisaDex336", "Invalid Input configuration on 'PreferredUnits'.", ex);
			}
			catch (ArgumentException ex)
			{
				// ParamName names the setting that failed, such as FilterPoints from the range
				// validator.
				var msg = $"Invalid Input configuration on '{ex.ParamName}'.";
				logger.Error(msg);
				throw new InvalidInstrumentConfigurationException("PrisaDex336", msg, ex);
			}
		}

		private double GetCurveLimitInKelvin()
		{
			var query = $"CRVHDR? {input.CurveNumber}";
			var response = communicator.Query(query);
			var temperatureParameters = response.Split(',');

			var curveLimitInKelvin = 0.0;
			try
			{
				// Reads the fourth comma-separated field. A reply with fewer than four fields
				// raises IndexOutOfRangeException, which is caught below.
				curveLimitInKelvin = double.Parse(temperatureParameters[3], CultureInfo.InvariantCulture);
			}
			catch (IndexOutOfRangeException ex)
			{
				ThrowInstrumentCommunicationExceptionOnParseError(ex, response);
			}
			catch (ArgumentException ex)
			{
				ThrowInstrumentCommunicationExceptionOnParseError(ex, response);
			}
			catch (FormatException ex)
			{
				ThrowInstrumentCommunicationExceptionOnParseError(ex, response);
			}
			catch (OverflowException ex)
			{
				ThrowInstrumentCommunicationExceptionOnParseError(ex, response);
			}

			// Every catch throws, so the starting 0.0 is never returned after a failure.
			return curveLimitInKelvin;
		}

		private string BuildInitializationCommand()
		{
			// Converts the sensor type name to its enum value, which INTYPE sends as an integer.
			var type = (SensorType)Enum.Parse(typeof(SensorType), input.SensorType);

			// For example, channel A, autorange on, manual range 2, compensation off, and type
			// value t with units value u give "INTYPE A,t,1,2,0,u;".
			var command =
				$"INTYPE {input.Channel},{(int)type}," +
				$"{(input.AutoRange ? 1 : 0)}," +
				$"{input.ManualRange},{(input.Compensation ? 1 : 0)}," +
				$"{(int)input.PreferredUnits}" +
				";";

			command += $"INCRV {input.Channel},{input.CurveNumber}" + ";";

			if (!string.IsNullOrEmpty(input.InputName))
			{
				var inputName = input.InputName;
				// Names longer than Constants.MaxInputNameLength are cut to that length before
				// sending.
				if (input.InputName.Length > Constants.MaxInputNameLength)
				{
					inputName = input.InputName.Substring(0, Constants.MaxInputNameLength);
				}
				// The name is sent inside double quotes.
				command += $"INNAME {input.Channel}," + $"\"{inputName}\"" + ";";
			}

			command +=
				$"FILTER {input.Channel},{(input.Filter ? 1 : 0)}," +
				$"{input.FilterPoints},{input.FilterWindow}" +
				";";

			// The last command has no trailing ';'. The limit is written with a decimal point
			// whatever the culture.
			command += FormattableString.Invariant($"TLIMIT {input.Channel},{input.ShutdownTemperature}");
			return command;
		}
	}
}
