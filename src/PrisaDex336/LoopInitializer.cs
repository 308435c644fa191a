namespace PrisaDex.PrisaDex336
{
    using MCSPlatformCommon.Communicators;

    /// <summary>
    /// PrisaDex.PrisaDex336.LoopInitializer initializes a Loop model.
    /// </summary>
    public class LoopInitializer : ILoopInitializer
    {
        private readonly ICommunicator communicator;
        private readonly IInputInitializer inputInitializer;
        private readonly IOutputInitializer outputInitializer;
        private readonly OptionCard optionCard;
        private Loop loop;

        /// <summary>
        /// Creates new PrisaDex.PrisaDex336.LoopInitializer instance.
        /// </summary>
        /// <param name="communicator">Communicator to communicate with PrisaDex 336/419 through.</param>
        /// <param name="inputInitializer">PrisaDex.PrisaDex336.IInputInitializer initializes the Input to be communicate with.</param>
        /// <param name="outputInitializer">PrisaDex.PrisaDex336.IOutputInitializer initializes the Output to be communicate with.</param>
        /// <param name="optionCard">PrisaDex.PrisaDex336.OptionCard indicates the OptionCard installed inside the PrisaDex 336 device.</param>
        public LoopInitializer(ICommunicator communicator, IInputInitializer inputInitializer, IOutputInitializer outputInitializer, OptionCard optionCard)
        {
            this.communicator = communicator;
            this.inputInitializer = inputInitializer;
            this.outputInitializer = outputInitializer;
            this.optionCard = optionCard;
        }

        /// <summary>
        /// Initializes a Loop Model and sends the setting commands to the device.
        /// </summary>
        /// <param name="loopToInitialize"></param>
        public void Initialize(Loop loopToInitialize)
        {
            // The inputs and outputs are set up before OUTMODE is sent, so that OUTMODE refers to
            // an input and output that are already configured. If either initializer throws,
            // OUTMODE is never written.
            loop = loopToInitialize;
            inputInitializer.Initialize(loop.Input);
            outputInitializer.Initialize(loop.Output);
            communicator.Write(BuildInitializationCommand());
        }

        /// <summary>
        /// Builds OUTMODE output,mode,input,powerup-enable. The input letter is converted to its
        /// numeric code for the installed option card, so the same letter can map to different
        /// codes under a different card.
        /// </summary>
        private string BuildInitializationCommand()
        {
            // OUTPUT MODE

            int integerInputChannel = loop.Input.Channel.ToIntegerInputChannel(optionCard);
            const int TemperatureOutputMode = 1;
            const int ClosedLoopControl = 0;

            return string.Format(
                "{0} {1},{2},{3},{4}",
                "OUTMODE",
                loop.Output.Channel,
                TemperatureOutputMode,
                integerInputChannel,
                ClosedLoopControl);
        }
    }
}
