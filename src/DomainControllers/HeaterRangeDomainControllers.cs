/*
 * Collection of heater range domain controllers made by the factory; it passes
 * createLoopKeyValuePairs true and createInputKeyValuePairs false to its base.
 */
namespace PrisaDex.DomainControllers
{
    using System;

    public class HeaterRangeDomainControllers : DictionaryOf<IHeaterRangeDomainController>, IHeaterRangeDomainControllers
    {
        public HeaterRangeDomainControllers(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<HeaterRangeDomainController> factory)
            : base(temperatureControllerConfiguration, factory, createLoopKeyValuePairs: true, createInputKeyValuePairs: false)
        {
        }
    }
}
