/*
 * Initializes one concrete Loop, taking the class rather than ILoop.
 */
namespace PrisaDex
{
    public interface ILoopInitializer
    {
        #region Methods

        void Initialize(Loop loop);

        #endregion
    }
}
