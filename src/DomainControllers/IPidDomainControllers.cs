namespace PrisaDex.DomainControllers
{
    /// <summary>
    /// Table of IPidDomainController by loop or input key.
    /// </summary>
    public interface IPidDomainControllers
    {
        IPidDomainController this[string key] { get; }
    }
}
