namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Whether the system runs on mains; only Offline puts the watchdog in discharge mode.
    /// </summary>
    public enum PowerSupplyStatus
    {
        Offline,
        Online,
        Unknown
    }
}
