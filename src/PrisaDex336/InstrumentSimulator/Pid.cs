namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    public class Pid
    {
        public double P { get; set; }

        public double I { get; set; }

        public double D { get; set; }
    }
}
