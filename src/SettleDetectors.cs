/*
 * Keyed collection of settle detectors, built by the base dictionary type from the configuration
 * with the supplied factory.
 */
using System;

namespace PrisaDex
{
    public class SettleDetectors : DictionaryOf<ISettleDetector>, ISettleDetectors
    {
        public SettleDetectors(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<ISettleDetector> factory) 
            : base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
