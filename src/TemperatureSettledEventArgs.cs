/*
 * Immutable event data reporting that a loop, identified by its key, has settled or timed out. It
 * records the setpoint, the temperature and time observed, and the settle criteria applied.
 */
using System;
using PrisaDex.DomainControllers;

namespace PrisaDex
{
    public class TemperatureSettledEventArgs : EventArgs
    {
        public TemperatureSettledEventArgs(string key, double setpoint, double temperature,
            DateTime dateTime, SettleCriteriaDomain settleCriteriaDomain, bool isTimeout=false)
        {
            Key = key;
            Setpoint = setpoint;
            Temperature = temperature;
            DateTime = dateTime;
            SettleCriteriaDomain = settleCriteriaDomain;
            // Defaults to false, so a settle report need not pass it, while a caller signalling a
            // timeout passes true.
            IsTimeout = isTimeout;
        }

        public string Key { get; }

        public DateTime DateTime { get; }

        public SettleCriteriaDomain SettleCriteriaDomain { get; }

        public double Setpoint { get; }

        public double Temperature { get; }

        public bool IsTimeout { get; }
    }
}
