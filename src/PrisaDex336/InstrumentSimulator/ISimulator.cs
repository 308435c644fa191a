namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    /// <summary>
    /// Simulated instrument: executes a command string and returns its reply.
    /// </summary>
    public interface ISimulator
    {
        string Execute(string command);
    }
}
