/*
 * Holds IHeaterErrorDetector instances in a DictionaryOf base, passing it the configuration, a
 * factory for concrete detectors, and the flags true and false.
 */
namespace PrisaDex.Errors
{
    public class HeaterErrorDetectors : DictionaryOf<IHeaterErrorDetector>, IHeaterErrorDetectors
    {
        public HeaterErrorDetectors(ITemperatureControllerConfiguration temperatureControllerConfiguration,
            System.Func<HeaterErrorDetector> factory)
            : base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
