/*
 * Reads the setpoint of an output named by loop key or channel, and labels it with the units of
 * the input that the instrument reports as controlling that output.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    public class SetpointReader : ReaderBase, ISetpointReader
    {
        private readonly IOutModeQuery outModeQuery;
        private readonly ISetpointQuery setpointQuery;
        private readonly ISensorInfoExtractor sensorInfoExtractor;

        public SetpointReader(ITemperatureControllerConfiguration temperatureControllerConfiguration, 
            IOutModeQuery outModeQuery, ISetpointQuery setpointQuery, IOutputChannelValidator outputChannelValidator,
            ISensorInfoExtractor sensorInfoExtractor) : base(temperatureControllerConfiguration, outputChannelValidator)
        {
            this.outModeQuery = outModeQuery;
            this.setpointQuery = setpointQuery;
            this.sensorInfoExtractor = sensorInfoExtractor;
        }

        public Temperature ReadSetpoint(string accessKeyOrOutputChannel)
        {
            var outputChannel = GetOutputChannelFromAccessKey(accessKeyOrOutputChannel);
            var outputModeParams = outModeQuery.QueryOutputMode(outputChannel);
            // The controlling input is read from the instrument, not from the configuration.
            // Passing true rejects inputs in sensor units or without a curve, so a setpoint is
            // never returned in sensor units.
            var sensorInfo = sensorInfoExtractor.GetSensorInfoByInputChannel(outputModeParams.InputChannel, true);

            return new Temperature(setpointQuery.QuerySetpoint(outputChannel), sensorInfo.PreferredUnits);
        }
    }
}
