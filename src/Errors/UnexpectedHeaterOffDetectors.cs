/*
 * Collection of unexpected heater off detectors made by the factory; it passes
 * createLoopKeyValuePairs true and createInputKeyValuePairs false to its base.
 */
namespace PrisaDex.Errors
{
    using System;

    public class UnexpectedHeaterOffDetectors : DictionaryOf<IUnexpectedHeaterOffDetector>, IUnexpectedHeaterOffDetectors
    {
        public UnexpectedHeaterOffDetectors(ITemperatureControllerConfiguration temperatureControllerConfiguration, Func<UnexpectedHeaterOffDetector> factory)
            : base(temperatureControllerConfiguration, factory, createLoopKeyValuePairs: true, createInputKeyValuePairs: false)
        {
        }
    }
}
