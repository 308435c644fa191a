/*
 * Queries the output mode parameters for one output channel.
 */
namespace PrisaDex
{
    public interface IOutModeQuery
    {
        #region Methods

        OutputModeParams QueryOutputMode(string outputChannel);

        #endregion
    }
}
