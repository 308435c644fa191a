using System;
using System.Diagnostics;

namespace PrisaDex.InstrumentSimulator
{
    /// <summary>
    /// Moves a setpoint (K) linearly toward a target at a rate in K/min. The value is worked out
    /// from a Stopwatch when read, ends exactly on the target and never passes it. Thread-safe.
    /// </summary>
    public class TemperatureSetpointRamper : ITemperatureSetpointRamper
    {
        private readonly object lockObject = new object();
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private double startSetpoint;
        private double startMinutes;
        private double targetSetpoint;
        private double rampRate;
        private bool isRamping;

        public bool IsSetpointRamping
        {
            get
            {
                lock (lockObject)
                {
                    Evaluate();
                    return isRamping;
                }
            }
        }

        /// <summary>
        /// Setting the value stops any ramp.
        /// </summary>
        public double CurrentSetpoint
        {
            get
            {
                lock (lockObject)
                {
                    return Evaluate();
                }
            }
            set
            {
                lock (lockObject)
                {
                    isRamping = false;
                    startSetpoint = value;
                }
            }
        }

        /// <summary>
        /// Ramps from the current value; a rate of 0 or less, or no change, steps to the setpoint.
        /// </summary>
        public void Start(double setpoint, double rampRate)
        {
            lock (lockObject)
            {
                startSetpoint = Evaluate();
                this.rampRate = rampRate;
                isRamping = rampRate > 0 && setpoint != startSetpoint;
                startSetpoint = isRamping ? startSetpoint : setpoint;
                startMinutes = stopwatch.Elapsed.TotalMinutes;
                targetSetpoint = setpoint;
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                startSetpoint = Evaluate();
                isRamping = false;
            }
        }

        /// <summary>
        /// While ramping, goes on from the current value toward the same target at the new rate (a
        /// rate of 0 or less ends on the target); otherwise only stores the rate.
        /// </summary>
        public void ChangeRampRate(double rampRate)
        {
            lock (lockObject)
            {
                var current = Evaluate();
                this.rampRate = rampRate;
                if (isRamping)
                {
                    isRamping = rampRate > 0;
                    startSetpoint = isRamping ? current : targetSetpoint;
                    startMinutes = stopwatch.Elapsed.TotalMinutes;
                }
            }
        }

        /// <summary>
        /// The value now; once the target is reached it is stored and the ramp ends.
        /// </summary>
        private double Evaluate()
        {
            if (!isRamping)
            {
                return startSetpoint;
            }
            var travelled = rampRate * (stopwatch.Elapsed.TotalMinutes - startMinutes);
            if (travelled < Math.Abs(targetSetpoint - startSetpoint))
            {
                return startSetpoint + Math.Sign(targetSetpoint - startSetpoint) * travelled;
            }
            isRamping = false;
            startSetpoint = targetSetpoint;
            return targetSetpoint;
        }
    }
}
