/*
 * Event data for reporting progress: a range from Min to Max, the current value within it, and a
 * message to show inside the progress display. All of it is fixed at construction.
 */
using System;

namespace PrisaDex
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double max, double min, double currentValue, string messageToShowInside)
        {
            Max = max;
            Min = min;
            CurrentValue = currentValue;
            MessageToShowInside = messageToShowInside;
        }

        public double Max { get; }
        public double Min { get; }
        public double CurrentValue { get; }
        public string MessageToShowInside { get; }
    }
}
