namespace PrisaDex.Errors
{
    /// <summary>
    /// Table of IUnexpectedHeaterOffDetector by loop or input key.
    /// </summary>
    public interface IUnexpectedHeaterOffDetectors
    {
        IUnexpectedHeaterOffDetector this[string key] { get; }
    }
}
