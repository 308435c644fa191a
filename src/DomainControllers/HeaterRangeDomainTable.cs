/*
 * Heater range domain table that is serialized with each item named HeaterRangeDomain, plus a deep
 * copy of its domains.
 */
namespace PrisaDex.DomainControllers
{
    using System.Runtime.Serialization;

    using PrisaDex.MLInfrastructure.InstrumentDriverCore;

    [CollectionDataContract(Namespace = "", ItemName = nameof(HeaterRangeDomain))]
    public class HeaterRangeDomainTable : DomainTable<HeaterRangeDomain>
    {
        public HeaterRangeDomainTable Copy()
        {
            // The new table holds a Copy of each domain in enumeration order, so changing a copied
            // domain leaves this table's domain objects untouched.
            var copiedHeaterRangeDomainTable = new HeaterRangeDomainTable();
            foreach (var heaterRange in this)
            {
                copiedHeaterRangeDomainTable.Add(heaterRange.Copy());
            }

            return copiedHeaterRangeDomainTable;
        }
    }
}
