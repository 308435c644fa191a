/*
 * Checks curves, returning success, and exposes an Error text afterwards.
 */
namespace PrisaDex
{
    public interface ICurveVerifier
    {
        #region Properties

        string Error { get; }

        #endregion

        #region Methods

        bool VerifyCurves();

        #endregion
    }
}
