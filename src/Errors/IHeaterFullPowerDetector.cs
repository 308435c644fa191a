/*
 * Disposable source of one event, HeaterFullPowerDetected, carrying HeaterFullPowerEventArgs.
 */
using System;

namespace PrisaDex.Errors
{
    public interface IHeaterFullPowerDetector : IDisposable
    {
        event EventHandler<HeaterFullPowerEventArgs> HeaterFullPowerDetected;
    }
}
