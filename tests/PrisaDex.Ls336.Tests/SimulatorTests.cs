/*
 * Drives the simulated instrument through a TestDriver's Driver, using raw Write, Query and Read
 * calls and checking timing with Thread.Sleep and a Stopwatch. A chained query is split on
 * semicolons, and only the query parts add answers to the reply, joined by semicolons in order.
 * Each test builds its own TestDriver in a using block, so simulator state does not carry over
 * between tests.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using PrisaDex.DomainControllers;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.PrisaDex336;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>The simulated instrument, reached through the communicator the factory joins to it.</summary>
    public class SimulatorTests
    {
        /// <summary>
        /// Replies are parsed with the invariant culture, so a leading '+' and a '.' decimal parse
        /// whatever the thread culture is; for example "+300.000" gives 300.
        /// </summary>
        private static double Number(string reply) => double.Parse(reply, CultureInfo.InvariantCulture);

        [Fact]
        public void AChainedQueryAnswersEachPartInOrder()
        {
            using var test = new TestDriver();

            Assert.Equal("+295.000;000;1,1,0;+50.0,+20.0,+0.0;0", test.Driver.Query("KRDG? A;RDGST? A;OUTMODE? 1;PID? 1;RAMPST? 1"));
            // The PID and RANGE parts add nothing to the reply, so only the KRDG? B answer comes
            // back, yet the RANGE 3,1 sent after it still takes effect, as the next line shows.
            Assert.Equal("+295.000", test.Driver.Query("PID 3,1,2,3;KRDG? B;RANGE 3,1"));
            Assert.Equal("1", test.Driver.Query("RANGE? 3"));
        }

        [Fact]
        public void ASetpointRampsAtTheRampRateAndTheTemperatureFollows()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            var stopwatch = Stopwatch.StartNew();
            // A ramp rate of 60.0 per minute is one degree per second, so from 295 the setpoint
            // should reach 300 after about five seconds.
            driver.Write("RAMP 1,1,60.0;SETP 1,300.000");
            Thread.Sleep(1500);
            var setpoint = Number(driver.Query("SETP? 1"));
            var elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
            // The stopwatch starts before the write, so the setpoint can be at most 295 plus the
            // elapsed seconds; the lower bound allows 0.3 s of lag. At 1.5 s elapsed the range is
            // 296.2 to 296.501.
            Assert.InRange(setpoint, 295 + (elapsedSeconds - 0.3), 295 + elapsedSeconds + 0.001);
            Assert.Equal("1", driver.Query("RAMPST? 1"));
            // A reading above 295.01 shows the temperature has started to move, and it must not
            // pass the ramping setpoint.
            Assert.InRange(Number(driver.Query("KRDG? A")), 295.01, setpoint);

            Thread.Sleep(4000);
            // After about 5.5 s in total the five-degree ramp has ended, so the setpoint holds 300
            // and RAMPST reports 0.
            Assert.Equal("+300.000;0", driver.Query("SETP? 1;RAMPST? 1"));
            Thread.Sleep(1000);
            Assert.InRange(Number(driver.Query("KRDG? A")), 299, 300);
            // Sensor B stays at its start value; only A follows the loop's setpoint.
            Assert.Equal("+295.000", driver.Query("KRDG? B"));
        }

        [Fact]
        public void AConfiguredFaultAppearsAfterItsSeconds()
        {
            // The callback changes the simulator settings before the driver connects and must
            // return them.
            using var test = new TestDriver(settings =>
            {
                settings.SimulatorModeParams.Sensors["C"].SensorErrorType = TemperatureSensorStatus.S_Over;
                settings.SimulatorModeParams.Sensors["C"].SecondsToSensorError = 3;
                return settings;
            });

            Assert.Equal("000", test.Driver.Query("RDGST? C"));
            // SpinUntil keeps polling for up to 6000 ms, twice the configured 3 seconds, until the
            // status changes to the value the test expects for S_Over.
            Assert.True(SpinWait.SpinUntil(() => test.Driver.Query("RDGST? C") == "128", 6000));
        }

        [Fact]
        public void NumbersGoAndComeWithADecimalPointUnderACommaDecimalCulture()
        {
            using var test = new TestDriver();
            var communicator = test.Driver.Communicator;
            var logger = new Logger(null);
            var outputs = new OutputChannelValidator(logger);
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE any number formatted with the current culture would have a comma
            // decimal, which the next line confirms.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                new SetpointCommand(communicator, outputs).SetSetpoint("3", 301.25);
                new PidCommand(communicator, outputs, new NumberRangeValidator()).SetPid("3", 12.5, 3.5, 1.5);
                new RampCommand(communicator, outputs, new NumberRangeValidator()).SetRamp("3", OnOff.On, 2.5);
                new OutputInitializer(communicator, outputs, new NumberRangeValidator(), logger)
                    .Initialize(new Output { Channel = "1", HeaterPower = 25, HeaterResistance = 50, OutputUnits = "Current" });
                // Every reply must come back with '.' decimals; the expected +0.707 for HTRSET
                // equals the square root of 25/50.
                Assert.Equal("+301.250;+12.5,+3.5,+1.5;1,+2.5;2,0,+0.707,1", test.Driver.Query("SETP? 3;PID? 3;RAMP? 3;HTRSET? 1"));

                Assert.Equal(301.25, new SetpointQuery(communicator, outputs, logger).QuerySetpoint("3"));
                Assert.Equal(2.5, new RampQuery(communicator, outputs, logger).QueryRamp("3").DegreePerMinute);
                Assert.InRange(new TemperatureQuery(communicator, new InputChannelValidator(OptionCard.None, logger), logger).QueryTemperature("B", TemperatureUnits.Kelvin), 290, 300);
                // The expected value is parsed with the invariant culture, so the driver's own
                // parse of SRDG must not depend on the thread culture.
                Assert.Equal(double.Parse(test.Driver.Query("SRDG? A"), CultureInfo.InvariantCulture), test.Driver.GetTemperatureInSensorUnits("A"));

                // The rows of the logs keep their columns.
                var domain = new SettleCriteriaDomain {UpperBoundary = 300.5, WaitTimeInSeconds = 1.5, PlusMinusSettleBandDegrees = 0.5, DriftPerMinute = 0.25};
                // The row has seven fields, with unset properties printed as 0.
                Assert.Equal("300.5,1.5,0,0.5,0.25,0,0", domain.ToString());
                Assert.Equal("295.500,Valid,0.250", new InputMeasurement {TemperatureInPreferredUnits = 295.5, DriftPerMinute = 0.25}.ToString());
            }
            finally
            {
                // The original culture is restored even when an assertion fails, so later tests
                // keep it.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
