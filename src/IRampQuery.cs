/*
 * Queries the current Ramp settings for one output channel.
 */
namespace PrisaDex
{
    using PrisaDex.PrisaDex336;
    
    public interface IRampQuery
    {
        #region Methods

        Ramp QueryRamp(string outputChannel);

        #endregion
    }
}
