/*
 * Reads a heater output in two steps: ReaderBase first turns the caller's access key or output
 * channel into an output channel, and the heater query then returns that channel's current output.
 */
namespace PrisaDex
{
    public class HeaterOutputReader : ReaderBase, IHeaterOutputReader
    {
        private readonly IHeaterQuery heaterQuery;

        public HeaterOutputReader(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            IHeaterQuery heaterQuery,
            IOutputChannelValidator outputChannelValidator)
            : base(temperatureControllerConfiguration, outputChannelValidator)
        {
            this.heaterQuery = heaterQuery;
        }

        public HeaterOutput ReadHeaterOutput(string accessKeyOrOutputChannel)
        {
            var outputChannel = GetOutputChannelFromAccessKey(accessKeyOrOutputChannel);
            return heaterQuery.QueryHeaterOutput(outputChannel);
        }
    }
}
