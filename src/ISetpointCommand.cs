/*
 * Sets an output channel's setpoint, given in the preferred units.
 */
namespace PrisaDex
{
    public interface ISetpointCommand
    {
        #region Methods

        void SetSetpoint(string outputChannel, double setpointInPreferredUnits);

        #endregion
    }
}
