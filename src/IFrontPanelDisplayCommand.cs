/*
 * Configures the instrument's front panel display, either by default or from given input channels
 * with their units and given output channels.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;
    using System.Collections.Generic;

    public interface IFrontPanelDisplayCommand
    {
        #region Methods

        void SetFrontPanelDisplay();

        void SetFrontPanelDisplay(
            IDictionary<string, TemperatureUnits> inputChannels,
            ICollection<string> outputChannels);

        #endregion
    }

}
