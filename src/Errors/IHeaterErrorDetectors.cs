namespace PrisaDex.Errors
{
    /// <summary>
    /// Table of IHeaterErrorDetector by loop or input key.
    /// </summary>
    public interface IHeaterErrorDetectors
    {
        IHeaterErrorDetector this[string key] { get; }
    }
}
