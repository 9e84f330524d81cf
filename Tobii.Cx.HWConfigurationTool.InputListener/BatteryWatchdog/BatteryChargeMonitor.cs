/*
 * Flags a battery fault while on external power. A battery counts as faulted when it is below 90
 * percent, is not far above the least charged battery, and its usage history shows almost no
 * capacity change. BatteryMonitorBase samples every battery first and then calls
 * CheckErrorConditions, whose result goes through IsBatteryFaulted.
 */
using System;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public class BatteryChargeMonitor : BatteryMonitorBase
    {
        /// <summary>
        /// A battery at or above this percentage is treated as full and is never flagged.
        /// </summary>
        private const double FullyChargedPercantageWithTolerance = 90;
        private const double SignificantChargeDiffPrecentage = 40;

        public BatteryChargeMonitor(int sampleDepth)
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
            // with the least charged of them all.
            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                IsMinOrMaxCharged(battery);
            }

            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                BatteryUsageHistory history = BatteryUsage[battery];

                if (history.HasValidReferenceCapacity)
                {
                    var isBatteryNotFullyCharged = battery.PercentCapacityLeft < FullyChargedPercantageWithTolerance;

                    var isNotLeastChargedBattery = ! battery.Equals(_leastChargedBattery);
                    // Example: a battery at 70 percent with the least charged battery at 20 has a
                    // gap of 50, which is above 40, so it is skipped. At 50 against 20 the gap is
                    // 30, and the battery stays a candidate.
                    var batteryLevelToLeastChargedBatterySignificantlyDiffers = isNotLeastChargedBattery && (battery.PercentCapacityLeft - _leastChargedBattery.PercentCapacityLeft) > SignificantChargeDiffPrecentage;

                    var isDeltaWhenChargingToleratedToZero = history.AbsCapacityDeltaSum < ZeroCapacityTolerance;

                    if (isBatteryNotFullyCharged && !batteryLevelToLeastChargedBatterySignificantlyDiffers)
                    {
                        if (isDeltaWhenChargingToleratedToZero)
                        {
                            isAnyBatteryFaulted = true;
                        }
                    }
                }
            }

            IsBatteryFaulted = isAnyBatteryFaulted;
        }
    }
}
