namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Tells the battery monitor manager whether the system runs on mains.
    /// </summary>
    public interface IPowerSupplyStatusProvider
    {
        PowerSupplyStatus PowerSupplyStatus { get; }
    }
}
