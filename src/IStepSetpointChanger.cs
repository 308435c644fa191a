namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;

    /// <summary>
    /// Steps the setpoint at once rather than ramping it.
    /// </summary>
    public interface IStepSetpointChanger
    {
        #region Public Methods and Operators

        /// <summary>
        /// Changes the setpoint.
        /// </summary>
        /// <param name="setpoint">The setpoint.</param>
        /// <param name="preferredUnits">The units.</param>
        void ChangeSetpoint(string keyIn, double setpoint, TemperatureUnits preferredUnits);

        #endregion
    }
}
