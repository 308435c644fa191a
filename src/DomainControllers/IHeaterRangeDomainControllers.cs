namespace PrisaDex.DomainControllers
{
    /// <summary>
    /// Table of IHeaterRangeDomainController by loop or input key.
    /// </summary>
    public interface IHeaterRangeDomainControllers
    {
        IHeaterRangeDomainController this[string key] { get; }
    }
}
