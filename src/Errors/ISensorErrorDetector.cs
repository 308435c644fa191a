/*
 * Disposable source of one event, SensorErrorDetected, carrying SensorErrorEventArgs.
 */
using System;

namespace PrisaDex.Errors
{
    public interface ISensorErrorDetector : IDisposable
    {
        event EventHandler<SensorErrorEventArgs> SensorErrorDetected;
    }
}
