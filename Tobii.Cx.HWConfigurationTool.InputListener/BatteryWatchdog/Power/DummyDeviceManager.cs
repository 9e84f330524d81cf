using System.Collections.Generic;
using System.Linq;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Dummy batteries registered by unique id, each with its status provider and full charged
    /// capacity. Registered from the UI thread and read by the monitor's worker, hence the lock.
    /// </summary>
    public static class DummyDeviceManager
    {
        private static readonly object Locker = new object();
        private static readonly Dictionary<string, IBatteryStatusProvider> StatusProviders = new Dictionary<string, IBatteryStatusProvider>();
        private static readonly Dictionary<string, int> FullyChargedCapacities = new Dictionary<string, int>();

        /// <summary>
        /// Registering an id again replaces its provider and capacity.
        /// </summary>
        public static void AddDummyBatteryStatusProvider(string uniqueId, IBatteryStatusProvider statusProvider, int fullyChargedCapacity)
        {
            lock (Locker)
            {
                StatusProviders[uniqueId] = statusProvider;
                FullyChargedCapacities[uniqueId] = fullyChargedCapacity;
            }
        }

        public static void RemoveDummyBattery(string uniqueId)
        {
            lock (Locker)
            {
                StatusProviders.Remove(uniqueId);
                FullyChargedCapacities.Remove(uniqueId);
            }
        }

        /// <summary>
        /// A copy, keyed by unique id.
        /// </summary>
        public static Dictionary<string, IBatteryStatusProvider> EnumerateDummyBatteryStatusProviders()
        {
            lock (Locker)
            {
                return new Dictionary<string, IBatteryStatusProvider>(StatusProviders);
            }
        }

        /// <summary>
        /// One battery, with its first reading taken, per registered id that no real battery has;
        /// a real battery with a registered id keeps its place and only takes the dummy provider.
        /// </summary>
        public static List<BatteryDevice> EnumerateDummyBatteries(List<BatteryDevice> realBatteries)
        {
            var dummies = new List<BatteryDevice>();

            lock (Locker)
            {
                foreach (KeyValuePair<string, IBatteryStatusProvider> provider in StatusProviders)
                {
                    if (realBatteries.Any(battery => battery.UniqueId == provider.Key))
                    {
                        continue;
                    }

                    int capacity = FullyChargedCapacities[provider.Key];
                    var dummy = new BatteryDevice
                    {
                        DevicePath = string.Empty,
                        UniqueId = provider.Key,
                        SerialNumber = "Dummy",
                        StatusProvider = provider.Value,
                        Information = new BatteryDeviceInformation
                        {
                            IsSystemBattery = true,
                            IsRechargeable = true,
                            DesignedCapacity = capacity,
                            FullChargedCapacity = capacity
                        }
                    };
                    dummy.Refresh();
                    dummies.Add(dummy);
                }
            }

            return dummies;
        }
    }
}
