/*
 * Exposes sensor information as a list and finds one entry by input channel or access key; the
 * channel lookup can be asked to throw on sensor units or no curve.
 */
namespace PrisaDex
{
    using System.Collections.Generic;

    public interface ISensorInfoExtractor
    {
        #region Public Properties

        IReadOnlyList<SensorInfo> SensorInfo { get; }
        #endregion

        #region Public Methods and Operators

        SensorInfo GetSensorInfoByInputChannel(
            string inputChannel,
            bool throwIfSensorUnitsOrNoCurve = false);

        SensorInfo GetSensorInfoByAccessKey(string accessKey);
        #endregion
    }
}
