namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// A battery's power state flags reduced to one state by BatteryMonitorPowerStateConverter.
    /// </summary>
    public enum BatteryMonitorPowerState
    {
        Unknown,
        NotPresent,
        Charging,
        OnLineNotCharging,
        Discharging
    }
}
