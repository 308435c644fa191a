using System;
using System.Linq;
using Ls336Host;
using PrisaDex;
using PrisaDex.DomainControllers;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>
    /// A driver as the host makes it: the module loaded into the host's container, the driver from
    /// the registered factory, added to the monitor pane and, unless asked otherwise, connected.
    /// </summary>
    public sealed class TestDriver : IDisposable
    {
        public TestDriver(Func<Ls336Settings, Ls336Settings> configure = null, bool connect = true)
        {
            Host = new HostPlatform();
            var settings = new Ls336Settings();
            Driver = Host.CreateDriver(configure?.Invoke(settings) ?? settings);
            Driver.Connected = connect;
        }

        public HostPlatform Host { get; }

        public Ls336Driver Driver { get; }

        /// <summary>Settle criteria short enough for a test: 1 K band, 1 s wait, 1 min timeout.</summary>
        public static Ls336Settings QuickSettle(Ls336Settings settings)
        {
            settings.DriftMeasurementSeconds = 1;
            foreach (var loop in settings.Loops.Values)
            {
                loop.SettleCriteriaDomainTable = new SettleCriteriaDomainTable
                {
                    new SettleCriteriaDomain
                    {
                        UpperBoundary = 2000, WaitTimeInSeconds = 1, FastModeWaitTimeInSeconds = 1, PlusMinusSettleBandDegrees = 1,
                        DriftPerMinute = 5, FastModeDriftPerMinute = 5, TimeoutInMinutes = 1
                    }
                };
            }
            return settings;
        }

        public void Dispose()
        {
            Driver.Connected = false;
        }
    }
}
