/*
 * Disposable source of one event, HeaterErrorDetected, carrying HeaterErrorEventArgs.
 */
using System;

namespace PrisaDex.Errors
{
    public interface IHeaterErrorDetector : IDisposable
    {
        event EventHandler<HeaterErrorEventArgs> HeaterErrorDetected; 
    }
}
