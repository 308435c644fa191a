/*
 * Gives output readers the configured loops and an output-channel validator. Its helpers test
 * whether a name is a loop key and find which loop drives a given output channel.
 */
using System.Collections.Generic;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    public class OutputReaderBase
    {
        public OutputReaderBase(ITemperatureControllerConfiguration temperatureControllerConfiguration, IOutputChannelValidator outputChannelValidator)
        {
            OutputChannelValidator = outputChannelValidator;
            Loops = temperatureControllerConfiguration.Loops;
        }

        protected Loops Loops { get; }

        protected IOutputChannelValidator OutputChannelValidator { get; }

        protected bool IsKeyIncludedInConfiguration(string key)
        {
            // A null loop collection counts as having no keys.
            return Loops != null && Loops.ContainsKey(key);
        }
        
        protected bool IsOutputChannelMappedToKeyInConfiguration(string outputChannel, out string key)
        {
            if (Loops != null)
            {
                // The first loop whose output channel matches by exact string equality wins. If
                // nothing matches or there are no loops, key is null and the result is false.
                foreach (KeyValuePair<string, Loop> item in Loops)
                {
                    if (item.Value.Output.Channel == outputChannel)
                    {
                        key = item.Key;
                        return true;
                    }
                }
            }

            key = null;
            return false;
        }
    }
}
