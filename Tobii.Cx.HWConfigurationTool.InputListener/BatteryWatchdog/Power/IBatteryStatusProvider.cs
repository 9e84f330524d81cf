namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Where a battery takes its readings from on refresh: the driver, or a dummy timeline.
    /// </summary>
    public interface IBatteryStatusProvider
    {
        BatteryDeviceStatus GetStatus(BatteryDevice battery);
    }
}
