namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// The mains state a dummy power supply reports, named in the App.config setting
    /// DummyPowerSupplyState; Unknown keeps the system's own power supply status.
    /// </summary>
    public enum PowerSupplyState
    {
        Unknown,
        Offline,
        Online
    }
}
