using System;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// A battery fault set (CapacityConsumptionMismatch true) or cleared, with the ids of the
    /// batteries concerned where the monitor names them.
    /// </summary>
    public class IsBatteryFaultedChangedEventArgs : EventArgs
    {
        public IsBatteryFaultedChangedEventArgs(bool capacityConsumptionMismatch, string maxCapacityBatteryId, string maxConsumptionBatteryId)
        {
            CapacityConsumptionMismatch = capacityConsumptionMismatch;
            MaxCapacityBatteryId = maxCapacityBatteryId;
            MaxConsumptionBatteryId = maxConsumptionBatteryId;
        }

        public bool CapacityConsumptionMismatch { get; private set; }
        public string MaxCapacityBatteryId { get; private set; }
        public string MaxConsumptionBatteryId { get; private set; }
    }
}
