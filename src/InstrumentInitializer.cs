/*
 * Sends the configuration to the instrument once per instance: it sets the front panel display,
 * initializes each loop and each input, then disables every known input channel that no loop or
 * input uses. isInitialized is set only after all steps finish, so later calls return at once, and
 * a step that throws leaves the instance able to try again.
 */
using System.Collections.Generic;
using PrisaDex.PrisaDex336;

namespace PrisaDex
{
    public class InstrumentInitializer : IInstrumentInitializer
    {
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IInputInitializer inputInitializer;
        private readonly ILoopInitializer loopInitializer;
        private readonly IFrontPanelDisplayCommand frontPanelDisplayCommand;
        private bool isInitialized;

        public InstrumentInitializer(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            IInputInitializer inputInitializer,
            ILoopInitializer loopInitializer,
            IFrontPanelDisplayCommand frontPanelDisplayCommand)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.inputInitializer = inputInitializer;
            this.loopInitializer = loopInitializer;
            this.frontPanelDisplayCommand = frontPanelDisplayCommand;
        }

        public void InitializeInstrument()
        {
            if (isInitialized)
            {
                return;
            }

            frontPanelDisplayCommand.SetFrontPanelDisplay();
            // The list starts with every channel the hardware may have, and each channel in use is
            // struck off, leaving the channels to disable.
            var unusedChannels = SetupUnusedInputChannels();
            foreach (var loop in temperatureControllerConfiguration.Loops)
            {
                loopInitializer.Initialize(loop.Value);
                // List.Remove returns false instead of throwing when the channel is absent, so a
                // channel used by both a loop and an input, or one not in the list, causes no
                // error.
                unusedChannels.Remove(loop.Value.Input.Channel);
            }

            foreach (var input in temperatureControllerConfiguration.Inputs)
            {
                inputInitializer.Initialize(input.Value);
                unusedChannels.Remove(input.Value.Channel);
            }

            inputInitializer.DisableInputs(unusedChannels);
            isInitialized = true;
        }

        private IList<string> SetupUnusedInputChannels()
        {
            var inputChannelCollection = new List<string>
            {
                "A",
                "B",
                "C",
                "D"
            };

            // A scanner option card adds channels D1 to D5 to the base channels A to D.
            if (temperatureControllerConfiguration.OptionCard.ToEnumOptionCard() == OptionCard.Scanner)
            {
                inputChannelCollection.Add("D1");
                inputChannelCollection.Add("D2");
                inputChannelCollection.Add("D3");
                inputChannelCollection.Add("D4");
                inputChannelCollection.Add("D5");
            }

            return inputChannelCollection;
        }
    }
}
