namespace PrisaDex.Errors
{
    /// <summary>
    /// Table of IHeaterFullPowerDetector by loop or input key.
    /// </summary>
    public interface IHeaterFullPowerDetectors
    {
        IHeaterFullPowerDetector this[string key] { get; }
    }
}
