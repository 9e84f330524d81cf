/*
 * Keeps a sample history per battery and one shared fault flag for a monitoring strategy, and
 * leaves the fault rule to subclasses. A caller registers batteries with StarMonitoringBattery. On
 * each poll it calls RefreshBatteries and then MonitorBatteries, which samples every battery into
 * its history and runs CheckErrorConditions. The least and most charged references persist across
 * polls until their battery is removed or the monitor is reset. Fault changes surface through
 * IsBatteryFaulted, which raises IsBatteryFaultedChanged only when the value flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public abstract class BatteryMonitorBase : IBatteryMonitor
    {
        /// <summary>
        /// Used by subclasses: a summed absolute capacity change below this counts as no change.
        /// </summary>
        protected const double ZeroCapacityTolerance = 0.01;

        public event EventHandler<IsBatteryFaultedChangedEventArgs> IsBatteryFaultedChanged;

        private readonly int _sampleDepth;
        /// <summary>
        /// Holds one history per monitored battery, keyed by BatteryDevice equality, so the key set
        /// is the set of monitored batteries.
        /// </summary>
        protected readonly Dictionary<BatteryDevice, BatteryUsageHistory> BatteryUsage = new Dictionary<BatteryDevice, BatteryUsageHistory>();
        protected BatteryDevice _leastChargedBattery;
        protected BatteryDevice _mostChargedBattery;
        private bool _isBatteryFaulted;

        protected BatteryMonitorBase(int sampleDepth)
        {
            _sampleDepth = sampleDepth;
        }

        public int NumberOfMonitoredBatteries
        {
            get { return BatteryUsage.Count; }
        }

        public List<BatteryDevice> MonitoredBatteries
        {
            // Returns a copy, so callers can stop monitoring batteries while they iterate the
            // result.
            get { return new List<BatteryDevice>(BatteryUsage.Keys); }
        }

        protected bool IsBatteryFaulted
        {
            get { return _isBatteryFaulted; }
            // Raises the event only on a real change, so setting the same value on every poll
            // stays silent.
            set
            {
                if (value != _isBatteryFaulted)
                {
                    _isBatteryFaulted = value;
                    OnBatteryErrorChanged(_isBatteryFaulted);
                }

            }
        }

        protected void SampleBatteryValues()
        {
            var msgToLog = new StringBuilder("BatteryMonitor:\r\n");

            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                // The history was created with this monitor's sample depth in
                // StarMonitoringBattery.
                BatteryUsage[battery].Sample(battery.Status);

                msgToLog.Append(String.Format("\r\nSerial number:\t{0}\r\nUnique ID:\t{1}\r\nPower state:\t{2}\r\nCapacity:\t{3} [mAh]\r\nVoltage:\t\t{4} [mV]\r\nRate:\t\t{5}\r\n",
                                              battery.SerialNumber, battery.UniqueId, battery.Status.PowerState, battery.Status.Capacity, battery.Status.Voltage, battery.Status.Rate));
            }

            Log.Info(msgToLog.ToString());
        }

        /// <summary>
        /// Sampling must come before CheckErrorConditions so that the rule sees this poll's values.
        /// </summary>
        public void MonitorBatteries()
        {
            SampleBatteryValues();
            CheckErrorConditions();
        }

        public void StarMonitoringBattery(BatteryDevice batteryToMonitor)
        {
            if (!BatteryUsage.ContainsKey(batteryToMonitor))
            {
                BatteryUsage[batteryToMonitor] = new BatteryUsageHistory(_sampleDepth);
            }
        }

        public void StopMonitoringBattery(BatteryDevice batteryToStopMonitor)
        {
            if (BatteryUsage.ContainsKey(batteryToStopMonitor))
            {
                BatteryUsage.Remove(batteryToStopMonitor);
            }

            // Clearing a reference to the removed battery lets IsMinOrMaxCharged pick a new one
            // from the remaining batteries on the next check.
            if (_leastChargedBattery != null && _leastChargedBattery.Equals(batteryToStopMonitor))
            {
                _leastChargedBattery = null;
            }

            if (_mostChargedBattery != null && _mostChargedBattery.Equals(batteryToStopMonitor))
            {
                _mostChargedBattery = null;
            }
        }

        /// <summary>
        /// Replaces the status provider of the first monitored battery with the given UniqueId and
        /// returns false when none matches.
        /// </summary>
        public bool TryToSetDummyProviderForBattery(IBatteryStatusProvider provider, string uniqueId)
        {
            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                if (battery.UniqueId == uniqueId)
                {
                    battery.StatusProvider = provider;
                    return true;
                }
            }

            return false;
        }

        public void RefreshBatteries()
        {
            foreach (BatteryDevice battery in BatteryUsage.Keys)
            {
                battery.Refresh();
                RemoveBatteryIfInvalidDummy(battery);
            }
        }

        public void ResetMonitor()
        {
            ResetMonitorInternal();
            _leastChargedBattery = null;
            _mostChargedBattery = null;
            BatteryUsage.Clear();
            // Set last, after the histories are gone; raises a fault-cleared event if a fault was
            // active.
            IsBatteryFaulted = false;
        }

        internal void OnBatteryErrorChanged(bool error)
        {
            EventHandler<IsBatteryFaultedChangedEventArgs> handler = IsBatteryFaultedChanged;
            if (handler != null)
            {
                handler(this, new IsBatteryFaultedChangedEventArgs(error, string.Empty, string.Empty));
            }
        }


        private static void RemoveBatteryIfInvalidDummy(BatteryDevice batteryDevice)
        {
            var isDummyBattery = batteryDevice.StatusProvider.GetType() == typeof(DummyBatteryStatusProvider);
            // A dummy battery whose state reads None is removed from the dummy device registry;
            // real batteries are left alone.
            var isRemoved = isDummyBattery && batteryDevice.Status.PowerState == BatteryPowerState.None;
            if (isRemoved)
            {
                DummyDeviceManager.RemoveDummyBattery(batteryDevice.UniqueId);
            }
        }

        protected abstract void ResetMonitorInternal();
        protected abstract void CheckErrorConditions();

        /// <summary>
        /// Updates both references from one battery. The strict comparisons keep the earlier
        /// battery on ties. Example: starting empty, batteries at 30 and 60 give least 30 and most
        /// 60, and a later battery at 30 does not replace the first.
        /// </summary>
        protected void IsMinOrMaxCharged(BatteryDevice batteryToCheck)
        {
            if (_leastChargedBattery == null)
            {
                _leastChargedBattery = batteryToCheck;
            }
            else if (_leastChargedBattery.PercentCapacityLeft > batteryToCheck.PercentCapacityLeft)
            {
                _leastChargedBattery = batteryToCheck;
            }

            if (_mostChargedBattery == null)
            {
                _mostChargedBattery = batteryToCheck;
            }
            else if (_mostChargedBattery.PercentCapacityLeft < batteryToCheck.PercentCapacityLeft)
            {
                _mostChargedBattery = batteryToCheck;
            }
        }
    }
}
