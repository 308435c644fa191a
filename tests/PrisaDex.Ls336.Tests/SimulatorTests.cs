using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>The simulated instrument, reached through the communicator the factory joins to it.</summary>
    public class SimulatorTests
    {
        private static double Number(string reply) => double.Parse(reply, CultureInfo.InvariantCulture);

        [Fact]
        public void AChainedQueryAnswersEachPartInOrder()
        {
            using var test = new TestDriver();

            Assert.Equal("+295.000;000;1,1,0;+50.0,+20.0,+0.0;0", test.Driver.Query("KRDG? A;RDGST? A;OUTMODE? 1;PID? 1;RAMPST? 1"));
            Assert.Equal("+295.000", test.Driver.Query("PID 3,1,2,3;KRDG? B;RANGE 3,1"));
            Assert.Equal("1", test.Driver.Query("RANGE? 3"));
        }

        [Fact]
        public void ASetpointRampsAtTheRampRateAndTheTemperatureFollows()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            var stopwatch = Stopwatch.StartNew();
            driver.Write("RAMP 1,1,60.0;SETP 1,300.000");
            Thread.Sleep(1500);
            var setpoint = Number(driver.Query("SETP? 1"));
            var elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
            Assert.InRange(setpoint, 295 + (elapsedSeconds - 0.3), 295 + elapsedSeconds + 0.001);
            Assert.Equal("1", driver.Query("RAMPST? 1"));
            Assert.InRange(Number(driver.Query("KRDG? A")), 295.01, setpoint);

            Thread.Sleep(4000);
            Assert.Equal("+300.000;0", driver.Query("SETP? 1;RAMPST? 1"));
            Thread.Sleep(1000);
            Assert.InRange(Number(driver.Query("KRDG? A")), 299, 300);
            Assert.Equal("+295.000", driver.Query("KRDG? B"));
        }

        [Fact]
        public void AConfiguredFaultAppearsAfterItsSeconds()
        {
            using var test = new TestDriver(settings =>
            {
                settings.SimulatorModeParams.Sensors["C"].SensorErrorType = TemperatureSensorStatus.S_Over;
                settings.SimulatorModeParams.Sensors["C"].SecondsToSensorError = 3;
                return settings;
            });

            Assert.Equal("000", test.Driver.Query("RDGST? C"));
            Assert.True(SpinWait.SpinUntil(() => test.Driver.Query("RDGST? C") == "128", 6000));
        }
    }
}
