/*
 * Collection of PID domain controllers made by a factory typed to the interface; it passes
 * createLoopKeyValuePairs true and createInputKeyValuePairs false to its base.
 */
namespace PrisaDex.DomainControllers
{
    using System;

    public class PidDomainControllers : DictionaryOf<IPidDomainController>, IPidDomainControllers
    {
        public PidDomainControllers(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<IPidDomainController> factory)
            : base(temperatureControllerConfiguration, factory, createLoopKeyValuePairs: true, createInputKeyValuePairs: false)
        {
        }
    }
}
