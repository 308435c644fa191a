/*
 * Keyed collection of ramp-rate domain controllers built from the configuration through the given
 * factory; the two boolean arguments configure the base collection.
 */
namespace PrisaDex.DomainControllers
{
    using System;

    public class RampRateDomainControllers : DictionaryOf<IRampRateDomainController>, IRampRateDomainControllers
    {
        #region Constructors and Destructors

        public RampRateDomainControllers(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            Func<RampRateDomainController> factory)
            : base(temperatureControllerConfiguration, factory, true, false)
        {
        }

        #endregion
    }
}
