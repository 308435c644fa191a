/*
 * Throws when a sensor type string is invalid for an input channel.
 */
namespace PrisaDex
{
    public interface ISensorTypeValidator
    {
        #region Methods

        void ThrowIfInvalid(string inputChannel, string sensorTypeString);

        #endregion
    }
}
