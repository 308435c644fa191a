namespace PrisaDex.TemperatureMonitor
{
    /// <summary>
    /// Table of IDriftCalculator by loop or input key.
    /// </summary>
    public interface IDriftCalculators
    {
        IDriftCalculator this[string key] { get; }
    }
}
