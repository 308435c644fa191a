/*
 * Sets which curve an input uses. It checks the curve number against 0–59 and the channel against
 * the validator, then writes "INCRV channel,curve" without reading a reply.
 */
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
	public class CurveCommand : ICurveCommand
	{
		private readonly ICommunicator communicator;
		private readonly IInputChannelValidator inputChannelValidator;
		private readonly INumberRangeValidator numberRangeValidator;

		public CurveCommand(ICommunicator communicator, IInputChannelValidator inputChannelValidator,
		INumberRangeValidator numberRangeValidator)
		{
			this.communicator = communicator;
			this.inputChannelValidator = inputChannelValidator;
			this.numberRangeValidator = numberRangeValidator;
		}

		public void SetCurve(string inputChannel, int curve)
		{
			// The range includes 0 here, while InputInitializer requires 1–59 for the curve
			// number.
			numberRangeValidator.ThrowIfOutOfRange(curve, 0, 59, "curve");
			inputChannelValidator.ThrowIfInvalid(inputChannel);

			var command = $"INCRV {inputChannel},{curve}";
			communicator.Write(command);
		}
	}
}
