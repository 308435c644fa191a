/*
 * Two channel numberings: both use 0 for None and 1 to 3 for A to C, but the scanner version
 * splits D into D1 to D5 at 4 to 8.
 */
namespace PrisaDex.PrisaDex336
{
    public enum InputChannel
    {
        None = 0,
        A = 1,
        B = 2,
        C = 3,
        D = 4,
    }

    public enum InputChannelWithScannerOptionCard
    {
        None = 0,
        A = 1,
        B = 2,
        C = 3,
        D1 = 4,
        D2 = 5,
        D3 = 6,
        D4 = 7,
        D5 = 8,
    }
}
