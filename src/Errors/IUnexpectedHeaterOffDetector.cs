/*
 * Disposable source of UnexpectedHeaterOffDetected, with Enable and Disable methods alongside it.
 */
using System;

namespace PrisaDex.Errors
{
    public interface IUnexpectedHeaterOffDetector : IDisposable
    {
        event EventHandler<UnexpectedHeaterOffEventArgs> UnexpectedHeaterOffDetected;
        void Enable();
        void Disable();
    }
}
