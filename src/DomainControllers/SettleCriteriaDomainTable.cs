/*
 * Serializable table of settle-criteria domains written as SettleCriteriaDomain items; Copy builds
 * a new table of memberwise clones in the same order, so edits to the copy leave the original
 * alone.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "", ItemName = "SettleCriteriaDomain")]
    public class SettleCriteriaDomainTable : DomainTable<SettleCriteriaDomain>
    {
        #region Public Methods and Operators

        public SettleCriteriaDomainTable Copy()
        {
            var result = new SettleCriteriaDomainTable();
            foreach (var item in this)
            {
                result.Add(item.Copy());
            }

            return result;
        }
        #endregion
    }
}
