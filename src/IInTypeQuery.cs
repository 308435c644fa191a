/*
 * Queries an input channel's type settings, returned as an Input object.
 */
namespace PrisaDex
{
    public interface IInTypeQuery
    {
        #region Methods

        Input QueryInType(string inputChannel);

        #endregion
    }
}
