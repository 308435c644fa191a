/*
 * Throws when given an output channel name that fails validation.
 */
namespace PrisaDex
{
    public interface IOutputChannelValidator
    {
        #region Methods

        void ThrowIfInvalid(string outputChannel);

        #endregion
    }
}
