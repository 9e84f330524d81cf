namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// The fixed properties of a battery, read once when it is listed.
    /// </summary>
    public class BatteryDeviceInformation
    {
        public bool IsSystemBattery { get; set; }
        public bool IsRechargeable { get; set; }
        public string Chemistry { get; set; }
        public int DesignedCapacity { get; set; }
        /// <summary>
        /// The capacity the battery holds when full; PercentCapacityLeft is taken against it.
        /// </summary>
        public int FullChargedCapacity { get; set; }
        public int DefaultAlert1 { get; set; }
        public int DefaultAlert2 { get; set; }
        public int CriticalBias { get; set; }
        public int CycleCount { get; set; }
    }
}
