/*
 * Queries an input channel's temperature, returned in the preferred units passed in.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure.Enums;

    public interface ITemperatureQuery
    {
        #region Methods

        double QueryTemperature(string inputChannel, TemperatureUnits preferredUnits);

        #endregion
    }
}
