/*
 * Drives the Ls336 driver against its simulator through TestDriver and checks going to a
 * temperature or a setpoint: the order of control states, the heater ranges, PID, ramp and
 * setpoint values that the domain tables put on the instrument, the limit checks, starting,
 * replacing, pausing, resuming and canceling a run, a sensor fault raised in the background, the
 * async forms and the temperature waits. Instrument state is read back with raw queries such as
 * RANGE?, PID? and RAMP? through the driver, so expected strings follow the instrument's replies.
 * Driver events may come from other threads, hence the locked state list and WaitFor's polling
 * with a 30-second limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using PrisaDex.PrisaDex336;
using Xunit;

namespace PrisaDex.Ls336.Tests
{
    public class GoToTests
    {
        /// <summary>
        /// Subscribes before the run starts so no transition is missed; the handler adds under a
        /// lock on the list, so readers must lock it too.
        /// </summary>
        private static List<TemperatureControlState> RecordStates(Ls336Driver driver)
        {
            var states = new List<TemperatureControlState>();
            driver.StateChanged += (sender, e) =>
            {
                lock (states)
                {
                    states.Add(e.ControlState);
                }
            };
            return states;
        }

        /// <summary>
        /// Polls the condition for up to 30 seconds and fails the test with timed out instead of
        /// hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30)), "timed out");

        [Fact]
        public void GoToTemperatureRampsAndSettlesFollowingTheDomainTables()
        {
            using var test = new TestDriver(settings =>
            {
                // Within 5 K of the destination the fast range gives way to the table's own.
                settings.Minimum1XDegrees = 5;
                return TestDriver.QuickSettle(settings);
            });
            var driver = test.Driver;
            var states = RecordStates(driver);

            var result = driver.GoToTemperature(Temperature.Kelvin(305), CancellationToken.None);

            // The go-to task is finished before the change to Settled is raised.
            WaitFor(() => { lock (states) return states.Count == 4; });
            // Exactly four changes are expected, so a repeated or skipped state fails the test.
            Assert.Equal(new[] {TemperatureControlState.Ramping, TemperatureControlState.Waiting, TemperatureControlState.Settling, TemperatureControlState.Settled}, states);
            Assert.False(result.IsTimeout);
            Assert.Equal(305, result.FinishTemperatureInPreferredUnits, 0);
            Assert.Equal(TemperatureControlState.Settled, driver.ControlState);
            // The heater tables give output 1 range 1 above 300 K and output 2 range 3 above
            // 300 K; the control loop goes 3 K above the sample (offset table).
            Assert.Equal("1;3", driver.Query("RANGE? 1;RANGE? 2"));
            Assert.Equal("+0.0,+2.0,+20.0", driver.Query("PID? 1"));
            // 305 K plus the 3 K offset gives the control loop setpoint of 308.
            Assert.Equal(308, driver.ReadSetpoint("ControlLoop").Value);
        }

        [Fact]
        public void AFastRampStartsOnTheFastModeHeaterRangeAndARateGivenAloneRampsUniformly()
        {
            // No reading comes in the first five seconds after connect to change a range.
            using var test = new TestDriver(settings =>
            {
                settings.MonitorIntervalMilliseconds = 5000;
                return settings;
            });
            var driver = test.Driver;

            // Below 300 K the sample loop's table gives range 0, and 3 in fast mode.
            _ = driver.GoToSetpointAsync(298, CancellationToken.None);
            // No await comes before this check, so the fast-mode range must already be written
            // when GoToSetpointAsync hands back its task.
            Assert.Equal("3", driver.Query("RANGE? 1"));

            using var cancel = new CancellationTokenSource();
            // This overload blocks until the run ends, so it runs on the thread pool while the
            // test watches the ramp and then cancels it.
            var going = Task.Run(() => driver.GoToTemperature(330, 7, cancel.Token));
            // A rate given with no mode shows as ramping on at 7 on output 1.
            WaitFor(() => driver.Query("RAMP? 1") == "1,+7.0");
            cancel.Cancel();
            // GetResult rethrows the task's own exception rather than an AggregateException, so
            // ThrowsAny sees the cancellation.
            Assert.ThrowsAny<OperationCanceledException>(() => going.GetAwaiter().GetResult());
        }

        [Theory]
        [InlineData(ControlType.OneLoop)]
        [InlineData(ControlType.OneLoopWithDedicatedSampleSensor)]
        public void GoToTemperatureSettlesInTheOneLoopLayouts(ControlType controlType)
        {
            using var test = new TestDriver(settings =>
            {
                settings.ControlType = controlType;
                // The oven preset: control input C in °C, sample input D, thermocouple card.
                return TestDriver.QuickSettle(controlType == ControlType.OneLoop ? settings : settings.CreateDefaultHms8400OvenSettings());
            });
            var driver = test.Driver;
            // Target and input read back differ by layout: 305 on input A for the plain one-loop
            // layout, 40 on the oven preset's sample input D.
            var target = controlType == ControlType.OneLoop ? 305 : 40;

            var result = driver.GoToTemperature(target, TemperatureRampMode.Uniform, 60, CancellationToken.None);

            Assert.False(result.IsTimeout);
            Assert.Equal(TemperatureControlState.Settled, driver.ControlState);
            Assert.Equal(target, driver.GetTemperature(controlType == ControlType.OneLoop ? "A" : "D").Value.Value, 0);
        }

        [Fact]
        public void SetpointAndRampRateOutsideTheirLimitsAreErrors()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            Assert.Throws<ArgumentOutOfRangeException>(() => driver.GoToTemperature(Temperature.Kelvin(900), CancellationToken.None));
            Assert.Throws<ArgumentOutOfRangeException>(() => driver.GoToTemperature(350, TemperatureRampMode.Uniform, 200, CancellationToken.None));
            Assert.Throws<ArgumentOutOfRangeException>(() => driver.StartGoToTemperature(Temperature.Kelvin(100)));
            // The limit checks throw before anything starts, even for the start form, so the state
            // is still Off.
            Assert.Equal(TemperatureControlState.Off, driver.ControlState);
        }

        [Fact]
        public void StartGoToTemperatureReturnsAtOnceAndANewStartOrACancelEndsTheOldOne()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            driver.StartGoToTemperature(Temperature.Kelvin(330));
            // IsTemperatureRamping is already true when StartGoToTemperature returns.
            Assert.True(driver.IsTemperatureRamping);
            WaitFor(() => driver.ReadSetpoint("SampleLoop").Value > 296);

            // A second start without a cancel replaces the first run, and the setpoint turns down
            // toward 250 K.
            driver.StartGoToTemperature(Temperature.Kelvin(250));
            WaitFor(() => driver.ReadSetpoint("SampleLoop").Value < 295);
            driver.CancelLongRunningProcesses();

            // A canceled run ends in Settled, not Off.
            WaitFor(() => !driver.IsTemperatureRamping);
            Assert.Equal(TemperatureControlState.Settled, driver.ControlState);
        }

        [Fact]
        public void ABackgroundFailureIsReportedOnceByTheNextCall()
        {
            using var test = new TestDriver(settings =>
            {
                // Sensor A of the simulator reports T_Over after three seconds, while the go-to
                // below is under way.
                settings.SimulatorModeParams.Sensors["A"].SensorErrorType = TemperatureSensorStatus.T_Over;
                settings.SimulatorModeParams.Sensors["A"].SecondsToSensorError = 3;
                return settings;
            });
            var driver = test.Driver;
            var failed = new ManualResetEventSlim();
            driver.SensorErrorDetected += (sender, e) => failed.Set();

            driver.StartGoToTemperature(Temperature.Kelvin(330));
            Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));

            // A fault seen before the go-to has begun controlling fails it at the next reading.
            WaitFor(() => Record.Exception(() => driver.IsTemperatureRamping) is InvalidOperationException);
            // The failure is reported by one call only; this next read returns false without
            // throwing.
            Assert.False(driver.IsTemperatureRamping);
        }

        [Fact]
        public void GoToSetpointReturnsWhenTheSetpointIsReached()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            var result = driver.GoToSetpoint(300, TemperatureRampMode.Uniform, 60, CancellationToken.None);

            Assert.Equal(300, driver.ReadSetpoint("SampleLoop").Value);
            // GoToSetpoint returns once the setpoint reaches 300, while the temperature is still
            // being waited for, so the state is Waiting rather than Settled.
            Assert.Equal(TemperatureControlState.Waiting, driver.ControlState);
            Assert.NotNull(result);
        }

        [Fact]
        public async Task TheAsyncFormsCompleteWithTheirResult()
        {
            using var test = new TestDriver(TestDriver.QuickSettle);
            var driver = test.Driver;

            await driver.GoToSetpointAsync(290, TemperatureRampMode.Uniform, 60, CancellationToken.None);
            Assert.Equal(290, driver.ReadSetpoint("SampleLoop").Value);
            var result = await driver.GoToTemperatureAsync(292, TemperatureRampMode.Uniform, 60, CancellationToken.None);
            Assert.Equal(292, result.FinishTemperatureInPreferredUnits, 0);

            // A token already canceled cancels the task.
            using var canceled = new CancellationTokenSource();
            canceled.Cancel();
            // WaitAsync limits the wait to ten seconds, so a token that is not honored fails the
            // test instead of hanging it.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => driver.GoToTemperatureAsync(295, TemperatureRampMode.Uniform, 60, canceled.Token).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void StepChangeSetpointJumpsWithoutARamp()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            driver.StepChangeSetpoint("ControlLoop", 310);

            Assert.Equal(310, driver.ReadSetpoint("ControlLoop").Value);
            // ControlLoop's ramp is read on output 2; a reply starting with 0 means ramping is
            // off, as OnOff.Off numbers it.
            Assert.StartsWith("0,", driver.Query("RAMP? 2"));
        }

        [Fact]
        public async Task WaitingForATemperatureReturnsItOnceInside()
        {
            using var test = new TestDriver();
            var driver = test.Driver;
            var readings = 0;
            var errors = 0;
            driver.TemperatureMeasurementsUpdated += (sender, e) => readings++;
            driver.ErrorDetectedWhileMonitoring += (sender, e) => errors++;

            // While the reading holds still at 295 K, the wait goes on and so does the monitor.
            var waiting = driver.WaitUntilTemperatureRisesAboveAsync(298, CancellationToken.None);
            // More than ten readings arrive while the wait is pending, showing that the monitor
            // keeps running and raises no error during it.
            WaitFor(() => readings > 10);
            Assert.Equal(0, errors);
            Assert.False(waiting.IsCompleted);
            driver.StepChangeSetpoint("SampleLoop", 300);
            var temperature = await waiting;

            // The wait returns a temperature between the threshold 298 and the new setpoint 300.
            Assert.InRange(temperature, 298, 300);
            Assert.InRange(await driver.WaitUntilTemperatureFallsWithinRangeAsync(299, 301, null, CancellationToken.None), 299, 301);
            Assert.InRange(await driver.WaitUntilTemperatureFallsBelowAsync(301, CancellationToken.None), 299, 301);

            // A token already canceled cancels the wait.
            using var canceled = new CancellationTokenSource();
            canceled.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => driver.WaitUntilTemperatureRisesAboveAsync(400, canceled.Token).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void PauseHoldsTheRampResumeGoesOnAndStopEnds()
        {
            using var test = new TestDriver();
            var driver = test.Driver;

            driver.StartGoToTemperature(Temperature.Kelvin(330));
            WaitFor(() => driver.ReadSetpoint("SampleLoop").Value > 296);
            driver.Pause();
            Assert.Equal(TemperatureControlState.Paused, driver.ControlState);
            var held = driver.ReadSetpoint("SampleLoop").Value;
            Thread.Sleep(500);
            // Half a second after Pause the setpoint has not moved from the held value.
            Assert.Equal(held, driver.ReadSetpoint("SampleLoop").Value);

            driver.Resume();
            Assert.Equal(TemperatureControlState.Ramping, driver.ControlState);
            WaitFor(() => driver.ReadSetpoint("SampleLoop").Value > held);

            driver.Stop();
            // Stop ends the run in Settled.
            Assert.Equal(TemperatureControlState.Settled, driver.ControlState);
        }

        [Fact]
        public void AWaitResumedAfterAPauseWaitsOnlyForWhatIsLeft()
        {
            using var test = new TestDriver(settings =>
            {
                // QuickSettle's return value is dropped, so this relies on it changing the
                // settings in place before the wait time is raised to six seconds.
                TestDriver.QuickSettle(settings);
                foreach (var loop in settings.Loops.Values)
                {
                    loop.SettleCriteriaDomainTable[0].WaitTimeInSeconds = 6;
                }
                return settings;
            });
            var driver = test.Driver;
            var states = RecordStates(driver);

            // Two of the six seconds pass before the pause; four are left after it.
            driver.GoToSetpoint(296, TemperatureRampMode.Uniform, 60, CancellationToken.None);
            // GoToSetpoint returns when the setpoint is reached and the six-second wait begins;
            // two seconds pass here, leaving 6 − 2 = 4 after the pause and resume.
            Thread.Sleep(2000);
            driver.Pause();
            driver.Resume();
            var resumed = Stopwatch.StartNew();

            WaitFor(() => { lock (states) return states.Contains(TemperatureControlState.Settling); });
            // With four seconds left, Settling must appear between 3 and 6 seconds after resuming.
            Assert.InRange(resumed.Elapsed.TotalSeconds, 3, 6);
        }

        [Fact]
        public void ARefusedRampIsNotRestoredWithTheLastRampRates()
        {
            using var test = new TestDriver();
            // The command is built directly on the driver's communicator with validators of its
            // own, apart from the driver.
            var rampCommand = new RampCommand(test.Driver.Communicator, new OutputChannelValidator(new Logger(null)), new NumberRangeValidator());
            rampCommand.SetRamp("3", OnOff.On, 5);
            Assert.Throws<ArgumentOutOfRangeException>(() => rampCommand.SetRamp("4", OnOff.On, 2000));
            Assert.Throws<ArgumentOutOfRangeException>(() => rampCommand.SetRamp("5", OnOff.On, 1));
            // Output 3's ramp is turned off directly, so only the restore call can bring its rate
            // of 5 back.
            test.Driver.Write("RAMP 3,0,0");

            rampCommand.TurnOnRampWithLastRampRates();

            // Output 3 comes back on at 5, its last accepted rate, and output 4, whose only
            // SetRamp threw, stays off at 0.
            Assert.Equal("1,+5.0;0,+0.0", test.Driver.Query("RAMP? 3;RAMP? 4"));
        }
    }
}
