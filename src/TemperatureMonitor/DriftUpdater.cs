/*
 * Works out the drift per minute for every loop and unused input in one temperature controller
 * measurement and writes it back into that measurement. Each reading is wrapped in an InputReading
 * stamped with the measurement's single timestamp. It is then passed, with its key, either to an
 * external delegate when one is set or to that key's calculator from the injected collection.
 */
using System;

namespace PrisaDex.TemperatureMonitor
{
    public class DriftUpdater : IDriftUpdater
    {
        #region Constructors

        public DriftUpdater(IDriftCalculators driftCalculators)
        {
            this.driftCalculators = driftCalculators;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// When set, this replaces the per-key calculators entirely, and they are then neither
        /// called nor given any readings.
        /// </summary>
        public Func<string, InputReading, double>  ExternalDriftCalculator { get; set; }

        #endregion

        #region Public Methods

        public void UpdateDrift(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            foreach (var loopMeasurement in temperatureControllerMeasurement.LoopMeasurements)
            {
                // Update drift based on the loop temperature measurement for the current loop. 
                var inputReading = new InputReading
                {
                    TemperatureInPreferredUnits = loopMeasurement.Value.InputMeasurement.TemperatureInPreferredUnits,
                    Status = loopMeasurement.Value.InputMeasurement.Status,
                    Timestamp = temperatureControllerMeasurement.Timestamp
                };

                var drift = CalculateDrift(loopMeasurement.Key, inputReading);

                // Mutates the measurement in place, so callers see the drift on the same object
                // they passed in.
                loopMeasurement.Value.InputMeasurement.DriftPerMinute = drift;
            }

            foreach (var inputMeasurement in temperatureControllerMeasurement.InputMeasurements)
            {
                // Update drift based on the input temperature measurement for the current input.
                var inputReading = new InputReading
                {
                    TemperatureInPreferredUnits = inputMeasurement.Value.TemperatureInPreferredUnits,
                    Status = inputMeasurement.Value.Status,
                    Timestamp = temperatureControllerMeasurement.Timestamp
                };

                var drift = CalculateDrift(inputMeasurement.Key, inputReading);

                inputMeasurement.Value.DriftPerMinute = drift;
            }
        }
        #endregion

        #region Private Methods

        private double CalculateDrift(string key, InputReading newReading)
        {            
            // Invoke through ?. yields null only when no delegate is set, so the ?? fallback to
            // the key's own calculator applies in just that case.
            return ExternalDriftCalculator?.Invoke(key, newReading) ?? driftCalculators[key].CalculateDrift(newReading); 
        }
        #endregion

        #region Private Fields

        private readonly IDriftCalculators driftCalculators;

        #endregion
    }
}
