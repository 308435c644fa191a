namespace PrisaDex
{
    /// <summary>
    /// Table of ISettleDetector by loop or input key.
    /// </summary>
    public interface ISettleDetectors
    {
        ISettleDetector this[string key] { get; }
    }
}
