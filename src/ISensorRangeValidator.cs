/*
 * Throws when a range number is invalid for the given sensor type.
 */
namespace PrisaDex
{
    public interface ISensorRangeValidator
    {
        #region Methods

        void ThrowIfInvalid(string sensorType, int range);

        #endregion
    }
}
