/*
 * Chooses the front panel layout and writes it to the instrument without reading replies. The
 * parameterless overload collects input channels with their units from the configured loops and
 * stand-alone inputs, and output channels from the loops. Validation runs before any command is
 * sent. The branches are tested in a fixed order: scanner with no outputs gives mode 6, then
 * four-loop display with more than one output gives mode 5, then a single input gives the
 * single-input table, and everything else gives a custom layout. The custom layout is filled field
 * by field with DISPFLD, and leftover fields are blanked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;

namespace PrisaDex.PrisaDex336
{
	public class FrontPanelDisplayCommand : IFrontPanelDisplayCommand
	{
		private readonly ICommunicator communicator;
		private readonly IInputChannelValidator inputChannelValidator;
		private readonly IOutputChannelValidator outputChannelValidator;
		private readonly OptionCard optionCard;
		private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
		private readonly ILogger logger;

		public FrontPanelDisplayCommand(ICommunicator communicator, IInputChannelValidator inputChannelValidator,
			IOutputChannelValidator outputChannelValidator, OptionCard optionCard,
			ITemperatureControllerConfiguration temperatureControllerConfiguration, ILogger logger)
		{
			this.communicator = communicator;
			this.inputChannelValidator = inputChannelValidator;
			this.outputChannelValidator = outputChannelValidator;
			this.optionCard = optionCard;
			this.temperatureControllerConfiguration = temperatureControllerConfiguration;
			this.logger = logger;
		}

		public void SetFrontPanelDisplay()
		{
			var inputChannels = new Dictionary<string, TemperatureUnits>();
			var outputChannels = new List<string>();

			foreach (var keyValuePair in temperatureControllerConfiguration.Loops)
			{
				// Dictionary.Add throws ArgumentException if the same input channel appears in two
				// loops, or in both a loop and Inputs.
				inputChannels.Add(keyValuePair.Value.Input.Channel, keyValuePair.Value.Input.PreferredUnits);
				outputChannels.Add(keyValuePair.Value.Output.Channel);
			}

			foreach (var keyValuePair in temperatureControllerConfiguration.Inputs)
			{
				inputChannels.Add(keyValuePair.Value.Channel, keyValuePair.Value.PreferredUnits);
			}

			SetFrontPanelDisplay(inputChannels, outputChannels);
		}

		public void SetFrontPanelDisplay(IDictionary<string, TemperatureUnits> inputChannels, ICollection<string> outputChannels)
		{
			ValidateAndThrowIfInvalid(inputChannels, outputChannels);

			// The scanner test comes first, so a scanner setup with one input and no outputs gets
			// mode 6 rather than the single-input mode.
			if ((optionCard == OptionCard.Scanner) && (outputChannels.Count == 0))
			{
				SetAllInputsDisplayMode();
			}
			else if (temperatureControllerConfiguration.EnableFourLoopDisplayMode && (outputChannels.Count > 1))
			{
				SetFourLoopDisplayMode();
			}
			else if (inputChannels.Count == 1)
			{
				SetSingleInputDisplayMode(inputChannels.First().Key);
			}
			else
			{
				// Reached only with two or more inputs, because a single input takes the branch
				// above unless an earlier branch is chosen.
				SetMultipleInputDisplayMode(inputChannels, outputChannels);
			}
		}

		/// <summary>
		/// Maps the input count to a field count: 2 gives 2, 3 or 4 give 4, and 5 to 8 give 8.
		/// </summary>
		private static int GetNumberOfRequiredDisplayFields(IDictionary<string, TemperatureUnits> inputChannels)
		{
			int numberOfRequiredDisplayFields;

			if (inputChannels.Count == 2)
			{
				numberOfRequiredDisplayFields = 2;
			}
			else if (inputChannels.Count <= 4)
			{
				numberOfRequiredDisplayFields = 4;
			}
			else
			{
				numberOfRequiredDisplayFields = 8;
			}

			return numberOfRequiredDisplayFields;
		}

		private void ValidateAndThrowIfInvalid(IDictionary<string, TemperatureUnits> inputChannels, ICollection<string> outputChannels)
		{
			if (inputChannels == null)
			{
				throw new ArgumentNullException(nameof(inputChannels));
			}

			if (outputChannels == null)
			{
				throw new ArgumentNullException(nameof(outputChannels));
			}

			if (inputChannels.Count == 0)
			{
				var msg = $"'inputChannels' parameter contains no input channels.";
				logger.Error(msg);
				throw new ArgumentException(msg, nameof(inputChannels));
			}

			// A scanner card allows up to 8 inputs. Otherwise the limit is 4.
			var maxNumberOfInputChannels = 4;
			if (optionCard == OptionCard.Scanner)
			{
				maxNumberOfInputChannels = 8;
			}

			if (inputChannels.Count > maxNumberOfInputChannels)
			{
				var msg = $"'{nameof(inputChannels)}' parameter contains more than {maxNumberOfInputChannels} input channels.";
				logger.Error(msg);
				throw new ArgumentException(msg, nameof(inputChannels));
			}

			foreach (var keyValuePair in inputChannels)
			{
				inputChannelValidator.ThrowIfInvalid(keyValuePair.Key);
			}

			// A scanner setup may have no outputs, and it then gets the all-inputs mode.
			if ((outputChannels.Count == 0) && (optionCard != OptionCard.Scanner))
			{
				var msg = $"'outputChannels' parameter contains no output channels.";
				logger.Error(msg);
				throw new ArgumentException(msg, nameof(outputChannels));
			}

			foreach (var outputChannel in outputChannels)
			{
				outputChannelValidator.ThrowIfInvalid(outputChannel);
			}
		}

		private void SetAllInputsDisplayMode()
		{
			SendDisplayCommand(6);
		}

		private void SetFourLoopDisplayMode()
		{
			SendDisplayCommand(5);
		}

		private void SetMultipleInputDisplayMode(IDictionary<string, TemperatureUnits> inputChannels, IEnumerable<string> outputChannels)
		{
			var numberOfRequiredDisplayFields = GetNumberOfRequiredDisplayFields(inputChannels);
			// First() always finds an output. Zero outputs are either rejected by validation or
			// sent to the scanner branch.
			SetCustomDisplayMode(numberOfRequiredDisplayFields, outputChannels.First());

			var displayField = 1;
			foreach (var keyValuePair in inputChannels)
			{
				// Fields are numbered from 1 in the dictionary's enumeration order.
				SendDispFldCommand(displayField++, keyValuePair.Key, keyValuePair.Value);
			}

			// For example, 3 inputs fill fields 1–3. Field 4 is then sent with the empty channel,
			// code 0, and Kelvin units.
			for (var unusedDisplayField = displayField; unusedDisplayField <= numberOfRequiredDisplayFields; unusedDisplayField++)
			{
				SendDispFldCommand(unusedDisplayField, string.Empty, TemperatureUnits.Kelvin);
			}
		}

		private void SetSingleInputDisplayMode(string inputChannel)
		{
			// D and D1 share code 3, and D2–D5 map to 7–10. Every channel that
			// InputChannelValidator accepts is a key here.
			var displayFieldInputs = new Dictionary<string, int>
			{
				{ "A", 0 },
				{ "B", 1 },
				{ "C", 2 },
				{ "D", 3 },
				{ "D1", 3 },
				{ "D2", 7 },
				{ "D3", 8 },
				{ "D4", 9 },
				{ "D5", 10 }
			};

			SendDisplayCommand(displayFieldInputs[inputChannel]);
		}

		private void SendDisplayCommand(int displayMode)
		{
			var command = $"DISPLAY {displayMode}";
			communicator.Write(command);
		}

		private void SetCustomDisplayMode(int numberOfDisplayFields, string outputChannel)
		{
			var displayFieldCounts = new Dictionary<int, int>()
			{
				{ 2, 0 },
				{ 4, 1 },
				{ 8, 2 }
			};

			// For example, 3 inputs need 4 fields, so with output "1" this sends "DISPLAY 4,1,1".
			var command = $"DISPLAY 4,{displayFieldCounts[numberOfDisplayFields]},{outputChannel}";
			communicator.Write(command);
		}

		private void SendDispFldCommand(int field, string inputChannel, TemperatureUnits units)
		{
			var displayFieldInputs = new Dictionary<string, int>()
			{
				{ "", 0 },
				{ "A", 1 },
				{ "B", 2 },
				{ "C", 3 },
				{ "D", 4 },
				{ "D1", 4 },
				{ "D2", 5 },
				{ "D3", 6 },
				{ "D4", 7 },
				{ "D5", 8 }
			};

			// The empty key maps to 0 and is used to blank unused fields. For example, field 2
			// with channel B sends "DISPFLD 2,2,u", where u is the integer value of the units.
			var command = $"DISPFLD {field},{displayFieldInputs[inputChannel]},{(int)units}";
			communicator.Write(command);
		}
	}
}
