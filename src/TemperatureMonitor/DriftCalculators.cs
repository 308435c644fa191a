/*
 * Builds one drift calculator per configured key when it is constructed, each resolved from the
 * dependency container, so that drift can be looked up by loop or input key. Loop keys are added
 * first, then input keys. Because Dictionary.Add rejects duplicates, a key used for both a loop
 * and an input throws ArgumentException during construction.
 */
using Prism.Ioc;
using System.Collections.Generic;

namespace PrisaDex.TemperatureMonitor
{
    public class DriftCalculators : Dictionary<string, IDriftCalculator>, IDriftCalculators
    {
        #region Constructors

        public DriftCalculators(ITemperatureControllerConfiguration temperatureControllerConfiguration, IContainerProvider container)
        {
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.container = container;

            // Runs last in the constructor because it reads both fields assigned above.
            CreateDriftCalculators();
        }
        #endregion

        #region Private Methods

        private void CreateDriftCalculators()
        {
            foreach (var loopKeyValuePair in temperatureControllerConfiguration.Loops)
            {
                AddKeyValuePair(loopKeyValuePair.Key);
            }

            foreach (var inputKeyValuePair in temperatureControllerConfiguration.Inputs)
            {
                AddKeyValuePair(inputKeyValuePair.Key);
            }
        }

        private void AddKeyValuePair(string key)
        {
            Add(key, container.Resolve<IDriftCalculator>());
        }
        #endregion

        #region Private Fields

        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IContainerProvider container;

        #endregion
    }
}
