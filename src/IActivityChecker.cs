/*
 * Reports through a single check whether the instrument is currently active.
 */
namespace PrisaDex
{
    public interface IActivityChecker
    {
        #region Methods

        bool CheckIfInstrumentIsActive();

        #endregion
    }
}
