/*
 * Holds the ramp controllers for the configuration. Each is made by the factory and arranged by
 * the DictionaryOf base with the two flags given.
 */
using System;

namespace PrisaDex
{
    public class RampControllers : DictionaryOf<IRampController>, IRampControllers
    {
        public RampControllers(ITemperatureControllerConfiguration temperatureControllerConfiguration,
            Func<IRampController> factory) : base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
