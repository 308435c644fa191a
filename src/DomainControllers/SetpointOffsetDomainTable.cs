/*
 * Serializable table of setpoint-offset domains written as SetpointOffsetDomain items; Copy builds
 * a new table of memberwise clones in the same order, so changing an offset in the copy leaves the
 * original alone.
 */
namespace PrisaDex.DomainControllers
{
    using PrisaDex.MLInfrastructure.InstrumentDriverCore;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "", ItemName = "SetpointOffsetDomain")]
    public class SetpointOffsetDomainTable : DomainTable<SetpointOffsetDomain>
    {
        #region Public Methods and Operators

        public SetpointOffsetDomainTable Copy()
        {
            var result = new SetpointOffsetDomainTable();
            foreach (var item in this)
            {
                result.Add(item.Copy());
            }

            return result;
        }
        #endregion
    }
}
