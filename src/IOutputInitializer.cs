/*
 * Initializes one Output on the instrument through a single call.
 */
namespace PrisaDex
{
    public interface IOutputInitializer
    {
        #region Methods

        void Initialize(Output output);

        #endregion
    }
}
