// Stand-in for the VISA.NET types (Ivi.Visa) that the serial interface settings use.
namespace Ivi.Visa
{
    public enum SerialStopBitsMode
    {
        One = 10,
        OneAndOneHalf = 15,
        Two = 20
    }

    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }
}
