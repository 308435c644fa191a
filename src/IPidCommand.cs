/*
 * Sends the three p, i and d values for one output channel.
 */
namespace PrisaDex
{
    public interface IPidCommand
    {
        #region Methods

        void SetPid(string outputChannel, double p, double i, double d);

        #endregion
    }
}
