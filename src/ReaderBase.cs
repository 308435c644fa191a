/*
 * Lets readers accept either a loop key or a raw output channel and resolves it to the output
 * channel to query.
 */
namespace PrisaDex
{
    public class ReaderBase
    {
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly Loops loops;

        public ReaderBase(ITemperatureControllerConfiguration temperatureControllerConfiguration, IOutputChannelValidator outputChannelValidator)
        {
            this.outputChannelValidator = outputChannelValidator;
            loops = temperatureControllerConfiguration.Loops;
        }

        protected string GetOutputChannelFromAccessKey(string accessKeyOrOutputChannel)
        {
            string outputChannel;
            // A loop key wins over a channel of the same name. Anything else is taken as a channel
            // and passed to the validator. Example: a key that names a loop returns that loop's
            // output channel.
            if (loops.ContainsKey(accessKeyOrOutputChannel))
            {
                outputChannel = loops[accessKeyOrOutputChannel].Output.Channel;
            }
            else
            {
                outputChannel = accessKeyOrOutputChannel;
                outputChannelValidator.ThrowIfInvalid(outputChannel);
            }

            return outputChannel;
        }
    }
}
