/*
 * Tests for heater shutoff, time-to-temperature estimates, curve changes and fault events, all run
 * against a simulator-backed TestDriver. Each test builds a TestDriver and disposes it with using;
 * some pass a lambda that edits the settings and must return them. The driver's go-to runs in the
 * background, so tests wait for its results by polling queries with SpinWait, by waiting on a
 * TaskCompletionSource that an event handler fills, or by waiting on both with a fixed timeout.
 * Fault cases are set up through the simulator part of the settings, such as the seconds until a
 * sensor or heater fault appears.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ls336Host;
using MCSPlatformCommon.Drivers;
using PrisaDex;
using PrisaDex.Errors;
using PrisaDex.MLInfrastructure;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    /// <summary>Heaters off, estimates and curves on the simulator.</summary>
    public class HeaterAndCurveTests
    {
        [Fact]
        public void TurnOffHeaterEndsControlAndZeroesTheOutputs()
        {
            using var test = new TestDriver();
            var driver = test.Driver;
            // StartGoToTemperature returns before the go-to has finished, so its own writes to
            // output 2 could still land after the assertions below.
            driver.StartGoToTemperature(Temperature.Kelvin(330));
            // The go-to starts in the background; the control loop's ramp, then its heater range,
            // are its last steps.
            Assert.True(SpinWait.SpinUntil(() => driver.Query("RAMP? 2").StartsWith("1,") && driver.Query("RANGE? 2") != "0", TimeSpan.FromSeconds(10)));
            // Several commands can be joined with semicolons in one write, and a joined query
            // returns its answers joined the same way. Outputs 3 and 4 are switched on here so the
            // later turn-off calls have something to zero.
            driver.Write("RAMP 3,1,5;RANGE 3,1;RANGE 4,1");

            // With no channel, TurnOffHeater reaches only outputs 1 and 2, the two loops' outputs,
            // and sets the control state to Off. In each reply a range of 0 is followed by a ramp
            // reply of "0,+0.0", meaning ramp disabled at rate 0.
            driver.TurnOffHeater();
            Assert.Equal(TemperatureControlState.Off, driver.ControlState);
            Assert.Equal("0;0,+0.0;0;0,+0.0", driver.Query("RANGE? 1;RAMP? 1;RANGE? 2;RAMP? 2"));

            // A named output is turned off alone: output 4 still answers range 1 afterwards.
            driver.TurnOffHeater("3");
            Assert.Equal("0;0,+0.0;1", driver.Query("RANGE? 3;RAMP? 3;RANGE? 4"));

            driver.TurnOffAllHeaters();
            Assert.Equal("0", driver.Query("RANGE? 4"));
            // An output channel outside the instrument's set throws instead of sending a command.
            Assert.Throws<ArgumentOutOfRangeException>(() => driver.TurnOffHeater("5"));
        }

        [Fact]
        public void EstimatesAndRampRateDomainsComeFromTheSettingsTables()
        {
            // Within 10 K of the destination the table's rate is not accelerated.
            using var test = new TestDriver(settings =>
            {
                // The lambda gets the default settings and must return them; only the degrees rule
                // for the non-accelerated rate is changed here.
                settings.Minimum1XDegrees = 10;
                return settings;
            });
            var driver = test.Driver;

            // 50 K at 10 K/min, plus the 10 s wait of the settle domain.
            Assert.Equal(310, driver.EstimateTimeToGoToTemperature(300, 350, TemperatureRampMode.Uniform, 10), 6);
            // Fast: 300-320 at 20x4, 320-340 at 30x5, 340-350 at 30 K/min; no fast wait.
            Assert.Equal(15 + 8 + 20, driver.EstimateTimeToGoToTemperature(300, 350, TemperatureRampMode.Fast, 0), 6);
            // Descending: 340-350 at 30x4, 310-340 at 20x3, 300-310 at 20 K/min, plus the wait.
            Assert.Equal(5 + 30 + 30 + 10, driver.EstimateTimeToGoToTemperature(350, 300, TemperatureRampMode.Normal, 0), 6);
            // A uniform rate under 0.1 K/min counts as no ramp.
            Assert.Equal(10, driver.EstimateTimeToGoToTemperature(300, 350, TemperatureRampMode.Uniform, 0.05), 6);

            // The domain returned is the one holding 350 K; the ascending and descending tables
            // bound it differently, at 420 K and 450 K.
            Assert.Equal(420, driver.GetAscendingRampRateDomain("SampleLoop", 350).UpperBoundary);
            Assert.Equal(450, driver.GetDescendingRampRateDomain("SampleLoop", 350).UpperBoundary);
        }

        [Fact]
        public void ChangeCurveSetsTheInputsCurve()
        {
            using var test = new TestDriver();

            // ChangeCurve writes the input's curve, which INCRV? then reads back as "3"; curve 60
            // is refused with an exception.
            test.Driver.ChangeCurve("A", 3);

            Assert.Equal("3", test.Driver.Query("INCRV? A"));
            Assert.Throws<ArgumentOutOfRangeException>(() => test.Driver.ChangeCurve("A", 60));
        }
    }

    /// <summary>Fault detection while controlling, with faults set in the simulator part of the settings.</summary>
    public class FaultDetectionTests
    {
        /// <summary>
        /// Every wait in this class uses this limit, so a missing event fails the test rather than
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Theory]
        [InlineData("sensor", typeof(SensorErrorEventArgs))]
        [InlineData("heater", typeof(HeaterErrorEventArgs))]
        [InlineData("off", typeof(UnexpectedHeaterOffEventArgs))]
        [InlineData("full", typeof(HeaterFullPowerEventArgs))]
        public void AFaultWhileControllingRaisesItsEventAndTurnsControlOff(string fault, Type eventType)
        {
            // Each theory row configures exactly one fault; the other simulator values keep their
            // defaults.
            using var test = new TestDriver(settings =>
            {
                var simulator = settings.SimulatorModeParams;
                switch (fault)
                {
                    case "sensor":
                        // Input A starts reporting T_Over three seconds into the run.
                        simulator.Sensors["A"].SensorErrorType = TemperatureSensorStatus.T_Over;
                        simulator.Sensors["A"].SecondsToSensorError = 3;
                        break;
                    case "heater":
                        simulator.HeaterOutputs["2"].HeaterStatus = HeaterStatus.HeaterShort;
                        simulator.HeaterOutputs["2"].SecondsToHeaterError = 3;
                        break;
                    case "off":
                        simulator.HeaterOutputs["2"].SecondsToAbruptlyTurnOffHeater = 3;
                        break;
                    case "full":
                        // Output 2 goes to range High once the control input passes 300 K.
                        simulator.HeaterOutputs["2"].Percent = 100;
                        break;
                }
                return settings;
            });
            // All four handlers share one TaskCompletionSource and TrySetResult keeps only the
            // first event, so later events neither throw nor replace it, and a different fault
            // arriving first fails the type check.
            var raised = new TaskCompletionSource<EventArgs>();
            test.Driver.SensorErrorDetected += (sender, e) => raised.TrySetResult(e);
            test.Driver.HeaterErrorDetected += (sender, e) => raised.TrySetResult(e);
            test.Driver.UnexpectedHeaterOffDetected += (sender, e) => raised.TrySetResult(e);
            test.Driver.HeaterFullPowerDetected += (sender, e) => raised.TrySetResult(e);

            test.Driver.StartGoToTemperature(Temperature.Kelvin(330));

            Assert.True(raised.Task.Wait(Timeout));
            Assert.IsType(eventType, raised.Task.Result);
            // A fault seen before the go-to has begun controlling turns it off at the next reading.
            Assert.True(SpinWait.SpinUntil(() => test.Driver.ControlState == TemperatureControlState.Off
                && test.Driver.Query("RANGE? 1;RANGE? 2") == "0;0", Timeout));
        }

        [Fact]
        public void APortThatClosesWhileMonitoringIsReportedOnce()
        {
            using var test = new TestDriver(settings =>
            {
                // The simulator's reads start throwing two seconds after connecting, which the
                // monitor sees as a port that has closed.
                settings.SimulatorModeParams.SecondsToThrowExceptionOnRead = 2;
                return settings;
            });
            var errors = 0;
            // The handler can run on the monitoring thread, so the count is increased atomically.
            test.Driver.ErrorDetectedWhileMonitoring += (sender, e) => Interlocked.Increment(ref errors);

            Assert.True(SpinWait.SpinUntil(() => errors > 0, Timeout));
            // The extra 500 ms gives further monitor cycles the chance to report again; the count
            // must still be exactly 1.
            Thread.Sleep(500);

            Assert.Equal(1, errors);
        }

        [Fact]
        public void UnexpectedHeaterOffIsReportedOnlyWhileControllingAndNotRightAfterARampStarts()
        {
            using var test = new TestDriver(settings =>
            {
                settings.SimulatorModeParams.HeaterOutputs["2"].SecondsToAbruptlyTurnOffHeater = 1;
                return settings;
            });
            var raised = new TaskCompletionSource<DateTime>();
            // The handler records when the event arrived, so its delay after the go-to started can
            // be measured.
            test.Driver.UnexpectedHeaterOffDetected += (sender, e) => raised.TrySetResult(DateTime.Now);

            // The heater is already off while the loops are Off.
            Assert.False(raised.Task.Wait(1500));
            var rampStarted = DateTime.Now;
            test.Driver.StartGoToTemperature(Temperature.Kelvin(330));

            Assert.True(raised.Task.Wait(Timeout));
            // The event must come at least 2 s after the go-to call, so it is not raised on the
            // readings right after the ramp starts.
            Assert.True(raised.Task.Result - rampStarted >= TimeSpan.FromSeconds(2));
        }

        [Fact]
        public void UnexpectedHeaterOffIgnoresTheLastOffReadingBeforeANewDomainsRange()
        {
            // Both loops pass 300 K, where the heater range domains change (0 to 1 and 2 to 3);
            // the reading taken as the new range is sent still shows the old one.
            using var test = new TestDriver(TestDriver.QuickSettle);
            var raised = false;
            test.Driver.UnexpectedHeaterOffDetected += (sender, e) => raised = true;

            // GoToTemperature blocks until the go-to ends; 302 K at 100 K/min uniform passes just
            // over 300 K, where both outputs take new ranges.
            test.Driver.GoToTemperature(302, TemperatureRampMode.Uniform, 100, CancellationToken.None);

            Assert.False(raised);
            Assert.Equal(TemperatureControlState.Settled, test.Driver.ControlState);
            // Ranges 1 and 3 are the domains above 300 K for outputs 1 and 2.
            Assert.Equal("1;3", test.Driver.Query("RANGE? 1;RANGE? 2"));
        }

        [Fact]
        public void UnexpectedHeaterOffIsNotJudgedWhileTheLoopsAreUnknown()
        {
            // A heater left on makes the instrument active, so the loops start in Unknown.
            using var test = new TestDriver(settings =>
            {
                // Output 1 starts on range 1 before the driver connects.
                settings.SimulatorModeParams.HeaterRanges["1"] = 1;
                return settings;
            });
            var errors = 0;
            test.Driver.ErrorDetectedWhileMonitoring += (sender, e) => errors++;
            // The 300 ms sleep lets the monitor take readings, during which no error may be
            // reported.
            Thread.Sleep(300);

            Assert.Equal(TemperatureControlState.Unknown, test.Driver.ControlState);
            Assert.Equal(0, errors);
        }

        [Fact]
        public void FullPowerIsReportedOnlyOnRangeHighForLongerThanTheAllowedSeconds()
        {
            using var test = new TestDriver(settings =>
            {
                // Range High may run at full power for at most one second before the event is due.
                settings.AllowedHeaterFullPowerSeconds = 1;
                settings.SimulatorModeParams.HeaterOutputs["2"].Percent = 100;
                return settings;
            });
            DateTime? highSince = null;
            test.Driver.TemperatureMeasurementsUpdated += (sender, e) =>
            {
                // Only the first reading in which ControlLoop's output is on range 3 is kept,
                // marking when range High began.
                if (highSince == null && e.TemperatureControllerMeasurement.LoopMeasurements["ControlLoop"].OutputMeasurement.HeaterRange == 3)
                {
                    highSince = DateTime.Now;
                }
            };
            var raised = new TaskCompletionSource<DateTime>();
            test.Driver.HeaterFullPowerDetected += (sender, e) => raised.TrySetResult(DateTime.Now);

            // Output 2 starts at 100 % on range Medium and goes to High above 300 K.
            test.Driver.StartGoToTemperature(Temperature.Kelvin(330));

            Assert.True(raised.Task.Wait(Timeout));
            Assert.NotNull(highSince);
            // The event must come at least 0.5 s after range High was first seen, so full power is
            // not reported as soon as range High appears.
            Assert.True(raised.Task.Result - highSince.Value >= TimeSpan.FromSeconds(0.5));
        }

        [Fact]
        public void ARampRefusedForAHeaterFaultReportsAHeaterException()
        {
            using var test = new TestDriver(settings =>
            {
                // Output 1 reports HeaterOpen one second after connecting; the test waits for that
                // event before asking for a ramp.
                settings.SimulatorModeParams.HeaterOutputs["1"].HeaterStatus = HeaterStatus.HeaterOpen;
                settings.SimulatorModeParams.HeaterOutputs["1"].SecondsToHeaterError = 1;
                return settings;
            });
            var seen = false;
            test.Driver.HeaterErrorDetected += (sender, e) => seen = true;
            Assert.True(SpinWait.SpinUntil(() => seen, Timeout));

            // ThrowsAny accepts a wrapped exception, and GetBaseException unwraps it to reach the
            // HeaterException, which carries the channel and the status read.
            var exception = Assert.ThrowsAny<Exception>(() => test.Driver.GoToTemperature(330, CancellationToken.None));

            var heaterException = Assert.IsType<HeaterException>(exception.GetBaseException());
            Assert.Equal("1", heaterException.Channel);
            Assert.Equal(HeaterStatus.HeaterOpen, heaterException.HeaterStatus);
        }
    }
}
