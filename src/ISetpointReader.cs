/*
 * Reads a setpoint as a Temperature by access key or output channel.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure;

    public interface ISetpointReader
    {
        #region Methods

        Temperature ReadSetpoint(string accessKeyOrOutputChannel);

        #endregion
    }
}
