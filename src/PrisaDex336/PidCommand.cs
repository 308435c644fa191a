namespace PrisaDex.PrisaDex336
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using static System.FormattableString;

    /// <summary>
    /// Sends the command to configure the proportional, integral, and derivative parameters.
    /// </summary>
    public class PidCommand : IPidCommand
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;
        private readonly INumberRangeValidator numberRangeValidator;

        /// <summary>
        /// Creates a new instance of the <see cref="PidCommand"/> class.
        /// </summary>
        /// <param name="communicator">The communicator.</param>
        /// <param name="outputChannelValidator">The output channel validator.</param>
        /// <param name="numberRangeValidator">The number range validator.</param>
        public PidCommand(ICommunicator communicator, IOutputChannelValidator outputChannelValidator, INumberRangeValidator numberRangeValidator)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
            this.numberRangeValidator = numberRangeValidator;
        }

        /// <summary>
        /// Sends the command
        /// </summary>
        /// <param name="outputChannel">The output channel.</param>
        /// <param name="p">The proportional parameter.</param>
        /// <param name="i">The integral parameter.</param>
        /// <param name="d">The derivative parameter.</param>
        public void SetPid(string outputChannel, double p, double i, double d)
        {
            this.outputChannelValidator.ThrowIfInvalid(outputChannel);
            this.numberRangeValidator.ThrowIfOutOfRange(p, 0d, 1000d, "p");
            this.numberRangeValidator.ThrowIfOutOfRange(i, 0d, 1000d, "i");
            this.numberRangeValidator.ThrowIfOutOfRange(d, 0d, 200d, "d");

            string scpi = Invariant($"PID {outputChannel},{p:F1},{i:F1},{d:F1}");

            this.communicator.Write(scpi);
        }
    }
}
