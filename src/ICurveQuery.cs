/*
 * Reads back curve numbers, either for one input channel or for a collection of inputs at once.
 */
namespace PrisaDex
{
    using System.Collections.Generic;

    public interface ICurveQuery
    {
        #region Methods

        int QueryCurveNumber(string inputChannel);

        IEnumerable<int> QueryCurveNumbers(IReadOnlyCollection<string> inputs);

        #endregion
    }
}
