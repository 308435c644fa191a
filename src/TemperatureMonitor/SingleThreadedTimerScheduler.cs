/*
 * Runs a loop on a long-running task that waits one interval and then raises TimerElapsed. Ticks
 * therefore never overlap, and each one waits for the previous handler to return. The wait and the
 * handler call both happen under a lock shared with Start and Dispose, which replace or free the
 * token source and wait handle. When the loop ends, whether by cancellation, an exception from a
 * handler or disposal, TaskCompleted reports the task's exception and whether it was cancelled.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace PrisaDex.TemperatureMonitor
{
    public class SingleThreadedTimerScheduler : ISingleThreadedTimerScheduler
    {
        private readonly object lockObject = new object();
        private CancellationTokenSource cancellationTokenSource;
        private ManualResetEventSlim manualResetEventSlim;
        private int timeoutMilliseconds;
        private bool disposed;

        public event EventHandler TimerElapsed;
        public event AsyncCompletedEventHandler TaskCompleted;

        public void Start(int intervalMilliseconds)
        {
            timeoutMilliseconds = intervalMilliseconds;
            // Start cancels any earlier loop, then replaces the token source and wait handle under
            // the loop's lock, disposing the previous ones. Each loop waits on its own token, so
            // an earlier loop ends instead of ticking on the new ones.
            cancellationTokenSource?.Cancel();
            lock (lockObject)
            {
                CreateNewCancellationTokenSource();
                CreateNewManualResetEventSlim();
            }
            var token = cancellationTokenSource.Token;
            // LongRunning suits a loop that blocks for its whole life. The continuation runs
            // whether the task faulted, was cancelled or completed.
            Task.Factory.StartNew(() => DoStart(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(TaskFinished, TaskScheduler.Default);
        }

        public void Stop()
        {
            // Stop only cancels. The task ends once the pending wait sees the token, and the token
            // source is replaced at the next Start or freed at Dispose.
            cancellationTokenSource?.Cancel();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Taking the lock waits for any running wait and handler to finish, up to one
                // interval plus the handler's time, unless Stop cancelled the wait first.
                lock (lockObject)
                {
                    DisposeCancellationTokenSource();
                    DisposeManualResetEventSlim();
                }
                disposed = true;
            }
        }

        protected virtual void OnTimerElapsed()
        {
            TimerElapsed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTaskCompleted(AsyncCompletedEventArgs e)
        {
            TaskCompleted?.Invoke(this, e);
        }

        private void DoStart(CancellationToken token)
        {
            while (true)
            {
                lock (lockObject)
                {
                    // Null fields mean Dispose ran. The loop then breaks and the task completes
                    // without being cancelled.
                    if (manualResetEventSlim != null && cancellationTokenSource != null)
                    {
                        // Nothing in this class ever sets the handle, so the wait always runs the
                        // full interval unless the token is cancelled. Cancellation throws
                        // OperationCanceledException, which ends the task as cancelled. The tick
                        // period is therefore the interval plus the handler's run time.
                        manualResetEventSlim.Wait(timeoutMilliseconds, token);
                        // The handler runs while the lock is held, so Start and Dispose block
                        // until it returns.
                        OnTimerElapsed();
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private void TaskFinished(Task t)
        {
            // t.Exception is an AggregateException when a handler threw, and null for a task that
            // was cancelled or ran to completion.
            OnTaskCompleted(new AsyncCompletedEventArgs(t.Exception, t.IsCanceled, null));
        }

        private void CreateNewCancellationTokenSource()
        {
            DisposeCancellationTokenSource();
            cancellationTokenSource = new CancellationTokenSource();
        }

        private void CreateNewManualResetEventSlim()
        {
            DisposeManualResetEventSlim();
            manualResetEventSlim = new ManualResetEventSlim();
        }

        private void DisposeManualResetEventSlim()
        {
            manualResetEventSlim?.Dispose();
            manualResetEventSlim = null;
        }

        private void DisposeCancellationTokenSource()
        {
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
        }
    }
}
