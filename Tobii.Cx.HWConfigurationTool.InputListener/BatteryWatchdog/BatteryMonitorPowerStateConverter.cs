/*
 * Maps a battery power-state bitmask to one monitor state by checking flags in priority order:
 * charging wins over online, online over discharging, then absence, and anything else is Unknown.
 */
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public static class BatteryMonitorPowerStateConverter
    {
        /// <summary>
        /// One per thread, so calls from two threads at once do not overwrite each other's input.
        /// </summary>
        [System.ThreadStatic]
        private static BatteryPowerState _batteryPowerStateToConvert;

        public static BatteryMonitorPowerState Convert(BatteryPowerState batteryPowerState)
        {
            // Stored in the per-thread field that IsFlagSet reads.
            _batteryPowerStateToConvert = batteryPowerState;

            if (IsFlagSet(BatteryPowerState.Charging))
            {
                return BatteryMonitorPowerState.Charging;
            }

            // Example: a state with both OnLine and Discharging set returns OnLineNotCharging,
            // since OnLine is tested first.
            if (IsFlagSet(BatteryPowerState.OnLine) && !IsFlagSet(BatteryPowerState.Charging))
            {
                return BatteryMonitorPowerState.OnLineNotCharging;
            }

            if (IsFlagSet(BatteryPowerState.Discharging))
            {
                return BatteryMonitorPowerState.Discharging;
            }

            if (IsFlagSet(BatteryPowerState.None))
            {
                return BatteryMonitorPowerState.NotPresent;
            }

            return BatteryMonitorPowerState.Unknown;
        }

        private static bool IsFlagSet(BatteryPowerState batteryPowerState)
        {
            // True when any bit of the given flag is set in the stored state.
            return (_batteryPowerStateToConvert & batteryPowerState) > 0;
        }
    }
}
