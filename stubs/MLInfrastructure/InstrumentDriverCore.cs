// Stand-in for the maker's instrument-driver core (PrisaDex.MLInfrastructure.InstrumentDriverCore):
// logger over log4net, timestamp, validators, timer scheduler, domain tables.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using log4net;

namespace PrisaDex.MLInfrastructure.InstrumentDriverCore
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Fatal(string message);
    }

    /// <summary>Writes to a log4net logger; with no logger it writes nothing.</summary>
    public class Logger : ILogger
    {
        private readonly ILog log;

        public Logger(ILog log)
        {
            this.log = log;
        }

        public void Info(string message) => log?.Info(message);

        public void Error(string message) => log?.Error(message);

        public void Fatal(string message) => log?.Fatal(message);
    }

    public interface ITimestamp
    {
        DateTime SystemTimestamp { get; }
    }

    /// <summary>The start time plus the stopwatch's elapsed time.</summary>
    public class Timestamp : ITimestamp
    {
        private readonly DateTime start;
        private readonly Stopwatch stopwatch;

        public Timestamp(DateTime start, Stopwatch stopwatch)
        {
            this.start = start;
            this.stopwatch = stopwatch;
        }

        public DateTime SystemTimestamp => start + stopwatch.Elapsed;
    }

    public interface INumberRangeValidator
    {
        void ThrowIfOutOfRange<T>(T value, T minimum, T maximum, string parameterName) where T : IComparable<T>;
    }

    public class NumberRangeValidator : INumberRangeValidator
    {
        /// <summary>Bounds are inclusive.</summary>
        public void ThrowIfOutOfRange<T>(T value, T minimum, T maximum, string parameterName) where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0 || value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"{parameterName} must be between {minimum} and {maximum}.");
            }
        }
    }

    public interface IEnumValueValidator<in T> where T : Enum
    {
        void ThrowIfInvalid(T value);
    }

    public class EnumValueValidator<T> : IEnumValueValidator<T> where T : Enum
    {
        public void ThrowIfInvalid(T value)
        {
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new InvalidEnumArgumentException(typeof(T).Name, Convert.ToInt32(value), typeof(T));
            }
        }
    }

    public class TimerElapsedEventArgs : EventArgs
    {
    }

    public interface IThreadingTimerScheduler : IDisposable
    {
        event EventHandler<TimerElapsedEventArgs> TimerElapsed;

        void StartTimer(int intervalMilliseconds);

        void StopTimer();
    }

    /// <summary>Raises TimerElapsed once per StartTimer, after the interval, on a pool thread.</summary>
    public class ThreadingTimerScheduler : IThreadingTimerScheduler
    {
        private readonly Timer timer;

        public ThreadingTimerScheduler()
        {
            timer = new Timer(_ => TimerElapsed?.Invoke(this, new TimerElapsedEventArgs()));
        }

        public event EventHandler<TimerElapsedEventArgs> TimerElapsed;

        public void StartTimer(int intervalMilliseconds) => timer.Change(intervalMilliseconds, Timeout.Infinite);

        public void StopTimer() => timer.Change(Timeout.Infinite, Timeout.Infinite);

        public void Dispose() => timer.Dispose();
    }

    /// <summary>A measurement the user adds to the temperature log rows.</summary>
    public interface IUserMeasurement
    {
        string HeaderText { get; }
    }

    /// <summary>A row of a domain table: it covers values up to its upper boundary.</summary>
    [DataContract(Namespace = "")]
    public class Domain
    {
        [DataMember]
        public double UpperBoundary { get; set; }

        public override bool Equals(object obj) => obj is Domain other && obj.GetType() == GetType() && UpperBoundary.AreEqual(other.UpperBoundary, 5);

        public override int GetHashCode() => GetType().GetHashCode();
    }

    /// <summary>
    /// Domains in ascending order of upper boundary. A value falls in the first domain whose upper
    /// boundary is at or above it, or in the last domain when it is above all of them.
    /// </summary>
    public class DomainTable<T> : List<T> where T : Domain
    {
        public T CurrentDomain { get; private set; }

        public double HighestDomainBoundary => Count == 0 ? 0 : this.Max(domain => domain.UpperBoundary);

        public T GetDomain(double value) => this.FirstOrDefault(domain => value <= domain.UpperBoundary) ?? this.LastOrDefault();

        public void SetCurrentDomain(double value) => CurrentDomain = GetDomain(value);

        public void ResetCurrentDomain() => CurrentDomain = null;

        /// <summary>True, and the current domain moves, when the value falls in another domain.</summary>
        public bool IsOnNewDomain(double value, out T newDomain)
        {
            newDomain = GetDomain(value);
            if (ReferenceEquals(newDomain, CurrentDomain))
            {
                return false;
            }
            CurrentDomain = newDomain;
            return true;
        }

        public void AddInSortedOrder(T domain)
        {
            var index = FindIndex(existing => existing.UpperBoundary > domain.UpperBoundary);
            Insert(index < 0 ? Count : index, domain);
        }

        public override bool Equals(object obj) => obj is DomainTable<T> other && obj.GetType() == GetType() && this.SequenceEqual(other);

        public override int GetHashCode() => GetType().GetHashCode();
    }
}
