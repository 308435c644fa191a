/*
 * Initializes the instrument as a whole through one parameterless call.
 */
namespace PrisaDex
{
    public interface IInstrumentInitializer
    {
        #region Methods

        void InitializeInstrument();

        #endregion
    }
}
