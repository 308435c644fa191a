/*
 * Queries the TemperatureSensorStatus of one input channel.
 */
namespace PrisaDex
{
    public interface ITemperatureStatusQuery
    {
        #region Methods

        TemperatureSensorStatus QueryStatus(string inputChannel);

        #endregion
    }
}
