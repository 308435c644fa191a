namespace PrisaDex
{
    /// <summary>
    /// Table of IRampController by loop or input key.
    /// </summary>
    public interface IRampControllers
    {
        IRampController this[string key] { get; }
    }
}
