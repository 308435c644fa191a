/*
 * Sets an output's heater range, builds that command as text, or turns off all outputs.
 */
namespace PrisaDex
{
    public interface IRangeCommand
    {
        #region Methods

        void SetOutputRange(string outputChannel, int heaterRange);

        string GetRangeCommand(string outputChannel, int heaterRange);

        void TurnOffAllOutputs();

        #endregion
    }
}
