/*
 * Checks that the curve number the configuration assigns to each enabled input and each loop input
 * matches what the instrument reports for that channel. The constructor collects channel-to-curve
 * pairs once, and VerifyCurves queries all channels in one call and records the first mismatch in
 * Error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrisaDex
{
    public class CurveVerifier : ICurveVerifier
    {
        private readonly ICurveQuery curveQuery;
        private readonly Dictionary<string, int> curvesToVerify;

        public CurveVerifier(ITemperatureControllerConfiguration temperatureControllerConfiguration, ICurveQuery curveQuery)
        {
            this.curveQuery = curveQuery;
            curvesToVerify = new Dictionary<string, int>();
            // Inputs whose SensorType is "Disabled" are left out; each channel can be collected
            // only once, because Dictionary.Add throws on a key already present.
            var inputs = temperatureControllerConfiguration.Inputs.Where(i => i.Value.SensorType != "Disabled");
            foreach (var input in inputs)
            {
                curvesToVerify.Add(input.Value.Channel, input.Value.CurveNumber);
            }

            foreach (var loop in temperatureControllerConfiguration.Loops)
            {
                curvesToVerify.Add(loop.Value.Input.Channel, loop.Value.Input.CurveNumber);
            }
        }

        public string Error { get; private set; }

        public bool VerifyCurves()
        {
            // Keys and values go into parallel lists in the same enumeration order, so position i
            // of the query result is compared with channel i; the query must return one number per
            // channel in that order.
            var inputChannels = new Collection<string>();
            var configurationCurveNumbers = new List<int>();
            foreach (var curveConfig in curvesToVerify)
            {
                inputChannels.Add(curveConfig.Key);
                configurationCurveNumbers.Add(curveConfig.Value);
            }

            var queriedCurveNumbers = curveQuery.QueryCurveNumbers(inputChannels).ToList();
            for (var index = 0; index < configurationCurveNumbers.Count; index++)
            {
                if (configurationCurveNumbers[index] != queriedCurveNumbers[index])
                {
                    // Only the first mismatching channel is reported, and the method stops there.
                    Error = $"Curve {configurationCurveNumbers[index]} for Input {inputChannels[index]} does not exist.";
                    return false;
                }
            }

            Error = string.Empty;
            return true;
        }
    }
}
