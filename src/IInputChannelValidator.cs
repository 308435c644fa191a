/*
 * Lists the available input channels and throws when given a channel name that fails validation.
 */
namespace PrisaDex
{
    using System.Collections.Generic;

    public interface IInputChannelValidator
    {
        #region Properties

        IList<string> AvailableChannels { get; }

        #endregion

        #region Methods

        void ThrowIfInvalid(string inputChannel);

        #endregion
    }
}
