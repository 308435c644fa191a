namespace PrisaDex.DomainControllers
{
    /// <summary>
    /// Table of IRampRateDomainController by loop or input key.
    /// </summary>
    public interface IRampRateDomainControllers
    {
        IRampRateDomainController this[string key] { get; }
    }
}
