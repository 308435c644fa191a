/*
 * Reads heater output by either a loop access key or an output channel.
 */
namespace PrisaDex
{
    public interface IHeaterOutputReader
    {
        #region Methods

        HeaterOutput ReadHeaterOutput(string accessKeyOrOutputChannel);

        #endregion
    }
}
