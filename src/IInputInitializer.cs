/*
 * Initializes one input and disables a given list of inputs by name.
 */
namespace PrisaDex
{
    using System.Collections.Generic;

    public interface IInputInitializer
    {
        #region Methods

        void Initialize(Input inputToInitialize);

        void DisableInputs(IList<string> inputs);

        #endregion
    }
}
