namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// One battery as listed by DeviceManager or DummyDeviceManager. Each poll lists new instances,
    /// so two instances are the same battery when their unique ids match.
    /// </summary>
    public class BatteryDevice
    {
        public BatteryDevice()
        {
            // A real battery reads its driver until a dummy provider replaces it.
            StatusProvider = new DefaultBatteryStatusProvider();
            Information = new BatteryDeviceInformation();
            Status = new BatteryDeviceStatus();
        }

        public uint BatteryTag { get; set; }
        public string DevicePath { get; set; }
        public string UniqueId { get; set; }
        public string SerialNumber { get; set; }
        public BatteryDeviceInformation Information { get; set; }
        public BatteryDeviceStatus Status { get; set; }
        public IBatteryStatusProvider StatusProvider { get; set; }

        /// <summary>
        /// A battery whose tag, unique id or full capacity could not be read is not monitored.
        /// </summary>
        public bool IsValid
        {
            get { return BatteryTag != 0 && !string.IsNullOrEmpty(UniqueId) && Information.FullChargedCapacity > 0; }
        }

        /// <summary>
        /// The last reading's capacity against the full charged capacity, 0 when that is unknown.
        /// </summary>
        public double PercentCapacityLeft
        {
            get
            {
                if (Information.FullChargedCapacity <= 0)
                {
                    return 0;
                }

                return 100.0 * Status.Capacity / Information.FullChargedCapacity;
            }
        }

        public void Refresh()
        {
            Status = StatusProvider.GetStatus(this);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BatteryDevice;
            return other != null && string.Equals(UniqueId, other.UniqueId);
        }

        public override int GetHashCode()
        {
            return UniqueId == null ? 0 : UniqueId.GetHashCode();
        }
    }
}
