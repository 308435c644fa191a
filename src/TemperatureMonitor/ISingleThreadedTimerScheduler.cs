using System;
using System.ComponentModel;

namespace PrisaDex.TemperatureMonitor
{
    /// <summary>
    /// Disposable timer started with an interval in milliseconds, raising TimerElapsed and
    /// reporting task completion through an AsyncCompletedEventHandler.
    /// </summary>
    public interface ISingleThreadedTimerScheduler : IDisposable
    {
        event EventHandler TimerElapsed;
        event AsyncCompletedEventHandler TaskCompleted;
        void Start(int intervalMilliseconds);
        void Stop();
    }
}
