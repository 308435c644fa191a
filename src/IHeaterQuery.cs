/*
 * Queries the heater output of one output channel directly by channel name.
 */
namespace PrisaDex
{
    public interface IHeaterQuery
    {
        #region Methods

        HeaterOutput QueryHeaterOutput(string outputChannel);

        #endregion
    }
}
