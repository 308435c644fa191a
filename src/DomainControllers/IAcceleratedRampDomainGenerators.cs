namespace PrisaDex.DomainControllers
{
    /// <summary>
    /// Table of IAcceleratedRampDomainGenerator by loop or input key.
    /// </summary>
    public interface IAcceleratedRampDomainGenerators
    {
        IAcceleratedRampDomainGenerator this[string key] { get; }
    }
}
