using System;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// The PowerState flags of the driver's battery status. None (no flag) is what a dummy battery
    /// reads once it has been taken out.
    /// </summary>
    [Flags]
    public enum BatteryPowerState : uint
    {
        None = 0x00000000,
        OnLine = 0x00000001,
        Discharging = 0x00000002,
        Charging = 0x00000004,
        Critical = 0x00000008
    }
}
