/*
 * Turns ramping on or off for an output at a rate defaulting to zero, or restores the last rates.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;

    public interface IRampCommand
    {
        #region Methods

        void SetRamp(string outputChannel, OnOff onOff, double rampRate = 0.0);

        void TurnOnRampWithLastRampRates();

        #endregion
    }
}
