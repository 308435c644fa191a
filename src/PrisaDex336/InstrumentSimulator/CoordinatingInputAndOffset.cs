/*
 * Pairs an input channel name with a setpoint offset value.
 */
namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    public class CoordinatingInputAndOffset
    {
        public string InputChannel { get; set; }

        public double SetpointOffset { get; set; }
    }
}
