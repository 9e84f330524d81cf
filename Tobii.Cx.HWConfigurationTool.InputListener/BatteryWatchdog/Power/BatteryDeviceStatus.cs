namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// One reading of a battery. A reading that could not be taken keeps the defaults (all zero,
    /// power state None).
    /// </summary>
    public class BatteryDeviceStatus
    {
        public int Capacity { get; set; }
        public BatteryPowerState PowerState { get; set; }
        /// <summary>
        /// Negative while discharging.
        /// </summary>
        public int Rate { get; set; }
        public int Voltage { get; set; }
    }
}
