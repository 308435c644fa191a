/*
 * Holds IHeaterFullPowerDetector instances in a DictionaryOf base, passing it the configuration, a
 * factory for concrete detectors, and the flags true and false.
 */
namespace PrisaDex.Errors
{
    public class HeaterFullPowerDetectors : DictionaryOf<IHeaterFullPowerDetector>, IHeaterFullPowerDetectors
    {
        public HeaterFullPowerDetectors(ITemperatureControllerConfiguration temperatureControllerConfiguration,
            System.Func<HeaterFullPowerDetector> factory)
            : base(temperatureControllerConfiguration, factory, true, false)
        {
        }
    }
}
