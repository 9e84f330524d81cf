/*
 * Flags a battery fault while running on battery. A battery counts as faulted when it still holds
 * more than 1 percent, is not far below the most charged battery, and its usage history shows
 * almost no capacity change. The base class samples first, then calls CheckErrorConditions, whose
 * result goes through IsBatteryFaulted.
 */
using System;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public class BatteryDischargeMonitor : BatteryMonitorBase
    {
        private const double EmptyTolerancePercentgae = 1;
        private const double SignificantChargeDiffPrecentage = 20;

        public BatteryDischargeMonitor(int sampleDepth) 
            : base(sampleDepth)
        {
        }

        protected override void ResetMonitorInternal()
        {
        }

        protected override void CheckErrorConditions()
        {
            var isAnyBatteryFaulted = false;

            // The references are updated for every battery first, so each battery is compared
            // with the most charged of them all.
            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                IsMinOrMaxCharged(battery);
            }

            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                BatteryUsageHistory history = BatteryUsage[battery];

                if (history.HasValidReferenceCapacity)
                {
                    var isBatteryNotPracticallyEmpty = battery.PercentCapacityLeft > EmptyTolerancePercentgae;

                    var isNotMostChargedBattery = !battery.Equals(_mostChargedBattery);
                    // Example: a battery at 30 percent with the most charged battery at 60 has a
                    // gap of 30, which is above 20, so it is skipped. At 50 against 60 the gap is
                    // 10, and the battery stays a candidate.
                    var batteryLevelToMostChargedBatterySignificantlyDiffers = isNotMostChargedBattery && (_mostChargedBattery.PercentCapacityLeft - battery.PercentCapacityLeft) > SignificantChargeDiffPrecentage;

                    var isDeltaWhenDisChargingToleratedToZero = history.AbsCapacityDeltaSum < ZeroCapacityTolerance;

                    if (isBatteryNotPracticallyEmpty && !batteryLevelToMostChargedBatterySignificantlyDiffers)
                    {
                        if (isDeltaWhenDisChargingToleratedToZero)
                        {
                            isAnyBatteryFaulted = true;
                        }
                    }
                }
            }

            // Set once after all batteries are checked, so the event fires only when the overall
            // result flips.
            IsBatteryFaulted = isAnyBatteryFaulted;
        }
    }
}
