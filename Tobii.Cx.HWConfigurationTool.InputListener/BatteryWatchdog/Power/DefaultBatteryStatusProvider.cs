namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Reads the status of a real battery from its driver.
    /// </summary>
    public class DefaultBatteryStatusProvider : IBatteryStatusProvider
    {
        public BatteryDeviceStatus GetStatus(BatteryDevice battery)
        {
            return DeviceManager.GetBatteryStatus(battery.DevicePath, battery.BatteryTag);
        }
    }
}
