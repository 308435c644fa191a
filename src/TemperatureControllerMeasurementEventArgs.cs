/*
 * Event data that hands one whole temperature controller measurement to subscribers; the
 * measurement is set once in the constructor, and its property has a private setter.
 */
using System;

namespace PrisaDex
{
    public class TemperatureControllerMeasurementEventArgs : EventArgs
    {
        #region Constructor

        public TemperatureControllerMeasurementEventArgs(TemperatureControllerMeasurement temperatureControllerMeasurement)
        {
            TemperatureControllerMeasurement = temperatureControllerMeasurement;
        }

        #endregion

        #region Public Properties

        public TemperatureControllerMeasurement TemperatureControllerMeasurement { get; private set; }

        #endregion
    }
}
