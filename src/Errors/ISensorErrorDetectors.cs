namespace PrisaDex.Errors
{
    /// <summary>
    /// Table of ISensorErrorDetector by loop or input key.
    /// </summary>
    public interface ISensorErrorDetectors
    {
        ISensorErrorDetector this[string key] { get; }
    }
}
