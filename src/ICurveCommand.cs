/*
 * Assigns a curve number to one input channel on the instrument.
 */
namespace PrisaDex
{
    public interface ICurveCommand
    {
        #region Methods

        void SetCurve(string inputChannel, int curve);

        #endregion
    }
    
}
