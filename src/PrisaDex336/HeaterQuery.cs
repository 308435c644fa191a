/*
 * Reads the state of an output channel. Outputs "1" and "2" are treated as heaters, and four
 * queries are sent in one round trip: output, status, settings and range. Other valid outputs are
 * read with AOUT? and RANGE? and reported as analog voltage with status Valid. Overflow,
 * null-argument and format errors from parsing are logged at Fatal and rethrown as
 * InstrumentCommunicationException.
 */
using System;
using System.Globalization;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;

namespace PrisaDex.PrisaDex336
{
	public class HeaterQuery : IHeaterQuery
	{
		private readonly ICommunicator communicator;
		private readonly IOutputChannelValidator outputChannelValidator;
		private readonly ILogger logger;

		public HeaterQuery(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, ILogger logger)
		{
			this.communicator = communicator;
			this.outputChannelValidator = outputChannelValidator;
			this.logger = logger;
		}

		public HeaterOutput QueryHeaterOutput(string outputChannel)
		{
			try
			{
				outputChannelValidator.ThrowIfInvalid(outputChannel);

				// Only the exact strings "1" and "2" take the heater path. Any other channel that
				// passes validation is read as an analog output.
				if ((outputChannel == "1") || (outputChannel == "2"))
				{
					return DoQueryHeater(outputChannel);
				}

				return DoQueryAnalogOutput(outputChannel);
			}
			catch (OverflowException ex)
			{
				logger.Fatal("Parse error on QuerySetpoint() response.");
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", ex);
			}
			catch (ArgumentNullException ex)
			{
				logger.Fatal("Parse error on QuerySetpoint() response.");
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", ex);
			}
			catch (FormatException ex)
			{
				logger.Fatal("Parse error on QuerySetpoint() response.");
				throw new InstrumentCommunicationException(communicator.InstrumentSignature, "Parse error on QuerySetpoint() response.", ex);
			}
		}

		private HeaterOutput DoQueryHeater(string outputChannel)
		{
			// For output "1" this sends "HTR? 1;HTRST? 1;HTRSET? 1;RANGE? 1". The parts of the
			// reply are read back by position in the same order.
			var query =
				$"HTR? {outputChannel};" +
				$"HTRST? {outputChannel};" +
				$"HTRSET? {outputChannel};" +
				$"RANGE? {outputChannel}";

			var responses = communicator.Query(query).Split(";".ToCharArray());

			// The invariant culture means a decimal point parses the same way on any machine. The
			// integer parses use the current culture.
			var output = double.Parse(responses[0], CultureInfo.InvariantCulture);
			var status = (HeaterStatus)int.Parse(responses[1]);
			// The fourth comma-separated field of HTRSET? selects the units: 1 current, 2 power.
			var outputUnits = (HeaterOutputUnits)int.Parse(responses[2].Split(",".ToCharArray())[3]);
			// A reply with fewer parts raises IndexOutOfRangeException, which is not one of the
			// caught types and reaches the caller unwrapped.
			var range = int.Parse(responses[3]);

			return new HeaterOutput(output, range, outputUnits, status);
		}

		private HeaterOutput DoQueryAnalogOutput(string outputChannel)
		{
			var query = $"AOUT? {outputChannel};RANGE? {outputChannel}";
			var responses = communicator.Query(query).Split(";".ToCharArray());
			var output = double.Parse(responses[0], CultureInfo.InvariantCulture);
			var range = int.Parse(responses[1]);
			// The analog path has no status or units query, so the units and the status are fixed
			// values here.
			return new HeaterOutput(output, range, HeaterOutputUnits.AnalogOutputVoltage, HeaterStatus.Valid);
		}
	}
}
