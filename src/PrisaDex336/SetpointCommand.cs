namespace PrisaDex.PrisaDex336
{
    using MCSPlatformCommon.Communicators;
    using MCSPlatformCommon.Drivers;
    using static System.FormattableString;

    /// <summary>
    /// Sends the command to config the device for PID control.
    /// </summary>
    public class SetpointCommand : ISetpointCommand
    {
        private readonly ICommunicator communicator;
        private readonly IOutputChannelValidator outputChannelValidator;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetpointCommand"/> class.
        /// </summary>
        /// <param name="communicator">The communicator.</param>
        /// <param name="outputChannelValidator">The output channel validator.</param>
        public SetpointCommand(ICommunicator communicator, IOutputChannelValidator outputChannelValidator)
        {
            this.communicator = communicator;
            this.outputChannelValidator = outputChannelValidator;
        }

        /// <summary>
        /// Sends the command
        /// </summary>
        /// <param name="outputChannel">The output channel</param>
        /// <param name="setpointInPreferredUnits">The setpoint.  The units are determined by the device, but can in general be Celcius or Kelvin.</param>
        public void SetSetpoint(string outputChannel, double setpointInPreferredUnits)
        {
            // The setpoint itself is not range-checked. It is sent with 3 decimals after a point
            // whatever the culture, in the units the device currently uses for that loop.
            this.outputChannelValidator.ThrowIfInvalid(outputChannel);

            string scpi = Invariant($"SETP {outputChannel},{setpointInPreferredUnits:F3}");

            this.communicator.Write(scpi);
        }
    }
}
