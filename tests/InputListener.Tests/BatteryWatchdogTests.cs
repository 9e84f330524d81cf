/*
 * Tests the battery watchdog piece by piece. The monitor tests drive a charge or discharge monitor
 * by hand, setting each battery's Status and calling MonitorBatteries once per poll, and record
 * every IsBatteryFaultedChanged as true for a raised fault and false for a cleared one. The other
 * classes check that the manager polls on its own thread until cancelled, the sliding window of
 * BatteryUsageHistory, the conversion of power state flags, the strict bounds of IsWithinComposite
 * and the reading of a timeline file into statuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;
using Xunit;

namespace Tobii.Cx.HWConfigurationTool.InputListener.Tests
{
    public class BatteryMonitorTests
    {
        /// <summary>
        /// A window of two changes; with it a battery stuck at one capacity is not faulted after
        /// two polls and is faulted by the fourth.
        /// </summary>
        private const int SampleDepth = 2;

        private static BatteryMonitorBase CreateMonitor(bool charging, List<bool> faults)
        {
            BatteryMonitorBase monitor = charging ? (BatteryMonitorBase)new BatteryChargeMonitor(SampleDepth) : new BatteryDischargeMonitor(SampleDepth);
            monitor.IsBatteryFaultedChanged += (s, e) => faults.Add(e.CapacityConsumptionMismatch);
            return monitor;
        }

        private static BatteryDevice StartBattery(BatteryMonitorBase monitor, string uniqueId)
        {
            // FullChargedCapacity 1000 makes 10 capacity units one percentage point: 500 is half
            // full, 950 is 95 percent, 10 is 1 percent.
            var battery = new BatteryDevice { UniqueId = uniqueId, Information = new BatteryDeviceInformation { FullChargedCapacity = 1000 } };
            monitor.StarMonitoringBattery(battery);
            return battery;
        }

        private static void Poll(BatteryMonitorBase monitor, BatteryDevice battery, int capacity)
        {
            battery.Status = new BatteryDeviceStatus { Capacity = capacity };
            monitor.MonitorBatteries();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AStuckChargeIsFaultedOnceTheWindowIsFullAndClearedWhenItMoves(bool charging)
        {
            var faults = new List<bool>();
            BatteryMonitorBase monitor = CreateMonitor(charging, faults);
            BatteryDevice battery = StartBattery(monitor, "A");

            Poll(monitor, battery, 500);
            Poll(monitor, battery, 500);
            Assert.Empty(faults);

            Poll(monitor, battery, 500);
            Poll(monitor, battery, 500);
            // Polls three and four both see the stuck reading, yet only one true is recorded, so
            // the event fires on a change of fault state, not on every poll.
            Assert.Equal(new[] { true }, faults);

            // One move of 10 in the direction the monitor expects, up when charging and down when
            // discharging, clears the fault.
            Poll(monitor, battery, charging ? 510 : 490);
            Assert.Equal(new[] { true, false }, faults);
        }

        [Theory]
        [InlineData(true, 950)]
        [InlineData(false, 10)]
        public void AFlatReadingOfAFullOrEmptyBatteryIsNoFault(bool charging, int capacity)
        {
            var faults = new List<bool>();
            BatteryMonitorBase monitor = CreateMonitor(charging, faults);
            BatteryDevice battery = StartBattery(monitor, "A");

            // Four polls, as many as fault the half-full battery in the first test, so the absence
            // of a fault here comes from the battery being near full while charging or near empty
            // while discharging.
            for (int i = 0; i <= SampleDepth + 1; i++)
            {
                Poll(monitor, battery, capacity);
            }

            Assert.Empty(faults);
        }

        /// <summary>
        /// Charging, a stuck battery 45 points above the least charged one is skipped; discharging,
        /// one 25 points below the most charged one.
        /// </summary>
        [Theory]
        [InlineData(true, 300, 10, 750)]
        [InlineData(false, 750, -10, 500)]
        public void AStuckBatteryFarFromTheLeastOrMostChargedOneIsNoFault(bool charging, int movingStart, int movingStep, int stuckCapacity)
        {
            var faults = new List<bool>();
            BatteryMonitorBase monitor = CreateMonitor(charging, faults);
            BatteryDevice moving = StartBattery(monitor, "moving");
            BatteryDevice stuck = StartBattery(monitor, "stuck");

            // Charging, the moving battery reads 300, 310, 320, 330 while the stuck one stays at
            // 750; discharging, 750 falls to 720 against a stuck 500.
            for (int i = 0; i <= SampleDepth + 1; i++)
            {
                moving.Status = new BatteryDeviceStatus { Capacity = movingStart + i * movingStep };
                stuck.Status = new BatteryDeviceStatus { Capacity = stuckCapacity };
                monitor.MonitorBatteries();
            }

            Assert.Empty(faults);
        }
    }

    public class BatteryMonitorManagerTests
    {
        /// <summary>
        /// Counts reads atomically because the manager reads PowerSupplyStatus on its own thread
        /// while the test reads Reads.
        /// </summary>
        private sealed class CountingPowerSupply : IPowerSupplyStatusProvider
        {
            public int Reads;

            public PowerSupplyStatus PowerSupplyStatus
            {
                get { Interlocked.Increment(ref Reads); return PowerSupplyStatus.Online; }
            }
        }

        /// <summary>Each poll reads the mains state; a cancel stops the polling.</summary>
        [Fact]
        public void StartedMonitoringPollsUntilCancelled()
        {
            var supply = new CountingPowerSupply();
            var manager = new BatteryMonitorManager(TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(100)) { PowerSupplyStatusProvider = supply };

            manager.Start();
            // Waits up to 5 seconds for four reads; the cancel comes before the assert, so a
            // failed wait still stops the worker.
            bool polled = SpinWait.SpinUntil(() => supply.Reads >= 4, 5000);
            manager.CancelAsync();

            Assert.True(polled, "the worker did not poll");
            // The first pause lets a poll already under way finish; no read during the second
            // pause shows the polling has stopped.
            Thread.Sleep(200);
            int reads = supply.Reads;
            Thread.Sleep(200);
            Assert.Equal(reads, supply.Reads);
        }
    }

    public class BatteryUsageHistoryTests
    {
        [Fact]
        public void TheWindowHoldsTheReferenceAndTheLastDepthChanges()
        {
            // Traced with depth 3: after 100, 110, 105 the window is not full; the fourth sample
            // fills it as 100, 110, 105, 105 and the sum is 10 + 5 + 0 = 15; the fifth drops 100,
            // leaving 110, 105, 105, 105 and 5 + 0 + 0 = 5, so depth + 1 readings are needed
            // before the reference is valid.
            var history = new BatteryUsageHistory(3);

            history.Sample(new BatteryDeviceStatus { Capacity = 100 });
            history.Sample(new BatteryDeviceStatus { Capacity = 110 });
            history.Sample(new BatteryDeviceStatus { Capacity = 105 });
            Assert.False(history.HasValidReferenceCapacity);

            history.Sample(new BatteryDeviceStatus { Capacity = 105 });
            Assert.True(history.HasValidReferenceCapacity);
            Assert.Equal(15, history.AbsCapacityDeltaSum);

            history.Sample(new BatteryDeviceStatus { Capacity = 105 });
            Assert.Equal(5, history.AbsCapacityDeltaSum);
        }
    }

    public class BatteryStateTests
    {
        [Theory]
        [InlineData(BatteryPowerState.OnLine | BatteryPowerState.Charging, BatteryMonitorPowerState.Charging)]
        [InlineData(BatteryPowerState.OnLine, BatteryMonitorPowerState.OnLineNotCharging)]
        [InlineData(BatteryPowerState.Discharging | BatteryPowerState.Critical, BatteryMonitorPowerState.Discharging)]
        [InlineData(BatteryPowerState.None, BatteryMonitorPowerState.Unknown)]
        public void PowerStateFlagsConvertToOneMonitorState(BatteryPowerState flags, BatteryMonitorPowerState expected)
        {
            // Each flag set maps to a single state: Charging wins alongside OnLine, OnLine alone
            // is OnLineNotCharging, Critical does not change Discharging, and no flags gives
            // Unknown.
            Assert.Equal(expected, BatteryMonitorPowerStateConverter.Convert(flags));
        }

        [Fact]
        public void IsWithinCompositeHasAStrictBoundOnBothSides()
        {
            // Center 100, distance 5: 96 and 104 are within while 95 and 105 are not, so the check
            // is |value - 100| < 5.
            var within = new IsWithinComposite(100, 5);

            Assert.True(within.Of(104));
            Assert.True(within.Of(96));
            Assert.False(within.Of(105));
            Assert.False(within.Of(95));
        }
    }

    public class DummyBatteryStatusProviderTests
    {
        private static string WriteTimeline(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void EachReadingHoldsUntilTheNextOnesTime()
        {
            // The provider skips a line starting with # and an empty line, splits fields on
            // semicolons, accepts fractional seconds and reads the power state as comma-separated
            // flags; each reading holds from its time until the next, and the last still applies
            // an hour later.
            string file = WriteTimeline("# seconds;capacity mAh;rate mW;power state", "", "0;4000;-9000;Discharging", "60;3950;-9000;Discharging", "120.5;3950;5000;OnLine, Charging");
            try
            {
                var provider = new DummyBatteryStatusProvider(file);

                Assert.Equal(4000, provider.GetStatusAt(TimeSpan.FromSeconds(59)).Capacity);
                Assert.Equal(3950, provider.GetStatusAt(TimeSpan.FromSeconds(60)).Capacity);
                BatteryDeviceStatus last = provider.GetStatusAt(TimeSpan.FromHours(1));
                Assert.Equal(5000, last.Rate);
                Assert.Equal(BatteryPowerState.OnLine | BatteryPowerState.Charging, last.PowerState);
                // GetStatus, called right after construction, gives the first reading.
                Assert.Equal(4000, provider.GetStatus(null).Capacity);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnUnreadableLineIsReportedWithItsNumber()
        {
            string file = WriteTimeline("0;4000;-9000;Discharging", "60;lots;-9000;Discharging");
            try
            {
                var exception = Assert.Throws<FormatException>(() => new DummyBatteryStatusProvider(file));
                // Lines are numbered from 1, and the unreadable capacity is on the second line.
                Assert.Contains("line 2", exception.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
