/*
 * Serializable table of PID domains, written as PidDomain items with no XML namespace; Copy builds
 * a new table and adds each item's Copy() result in the same order instead of the items
 * themselves.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "", ItemName = "PidDomain")]
    public class PidDomainTable : DomainTable<PidDomain>
    {
        #region Public Methods and Operators

        public PidDomainTable Copy()
        {
            var result = new PidDomainTable();
            foreach (var item in this)
            {
                result.Add(item.Copy());
            }

            return result;
        }
        #endregion
    }
}
