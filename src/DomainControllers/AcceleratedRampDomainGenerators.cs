namespace PrisaDex.DomainControllers
{
    using System;

    /// <summary>
    /// One generator per hardware channel; controlled loop keys are not added.
    /// </summary>
    public class AcceleratedRampDomainGenerators  : DictionaryOf<IAcceleratedRampDomainGenerator>, IAcceleratedRampDomainGenerators
    {
        public AcceleratedRampDomainGenerators(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<AcceleratedRampDomainGenerator> factory)
            : base(temperatureControllerConfiguration, factory, createLoopKeyValuePairs: true, createInputKeyValuePairs: false)
        {
        }
    }
}
