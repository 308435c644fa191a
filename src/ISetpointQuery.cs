/*
 * Queries the current setpoint of one output channel as a number.
 */
namespace PrisaDex
{
    public interface ISetpointQuery
    {
        #region Methods

        double QuerySetpoint(string outputChannel);

        #endregion
    }
}
