using PrisaDex.MLInfrastructure.InstrumentDriverCore;

namespace PrisaDex.PrisaDex336
{
    using System;
    
    /// <summary>
    /// Validates the output channel format the user provided.
    /// </summary>
    public class OutputChannelValidator : IOutputChannelValidator
    {
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputChannelValidator"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public OutputChannelValidator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Throws an exception if the channel number is invalid.
        /// </summary>
        /// <param name="outputChannel">The output channel.</param>
        public void ThrowIfInvalid(string outputChannel)
        {
            // Only the exact strings "1" to "4" are accepted. Null, " 1" and "01" are all
            // rejected.
            if ((outputChannel != "1") && (outputChannel != "2") && (outputChannel != "3") && (outputChannel != "4"))
            {
                string errorMessage = "'outputChannel' parameter (" + outputChannel + ") is out of range.";

                this.logger.Error(errorMessage);
                // The parameter name "outputChannel" lets OutputInitializer report which field was
                // wrong.
                throw new ArgumentOutOfRangeException("outputChannel", errorMessage);
            }
        }
    }
}
