/*
 * Runs battery fault monitoring on a background thread, choosing a charge or discharge monitor
 * from the power supply status and forwarding their fault events. Start creates the worker and
 * resumes it. Each loop picks the mode, syncs the monitored batteries with the devices present,
 * refreshes and evaluates them, then sleeps for PollingRate. _locker guards the settings and the
 * pause wait, while _notifier carries the sleep between polls so that it can be cut short. Both
 * monitors receive every battery, but only the current one is refreshed and evaluated.
 */
using System;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public class BatteryMonitorManager
    {
        private enum MonitorMode
        {
            Na,
            ChargeMode,
            DischargeMode
        }

        private const string EventViewerLogginPrefix = "BatteryMonitor: ";

        private readonly object _locker = new object();
        private readonly object _notifier = new object();
        /// <summary>
        /// Starts true, so after Start the worker waits until Resume clears it. It is volatile
        /// because the worker and Resume read it outside the lock.
        /// </summary>
        private volatile bool _paused;

        public event EventHandler<IsBatteryFaultedChangedEventArgs> IsBatteryFaultedChanged;

        private readonly IBatteryMonitor _batteryChargeMonitor;
        private readonly IBatteryMonitor _batteryDischargeMonitor;

        private IBatteryMonitor _currentBatteryMonitor;

        private TimeSpan _pollingRate;
        /// <summary>
        /// Null before Start and after the worker has stopped; ThrowIfNotInitialized relies on
        /// this.
        /// </summary>
        private BackgroundWorker _worker;
        private IPowerSupplyStatusProvider _powerSupplyStatusProvider;
        private MonitorMode _batteryMonitorMode;

        public BatteryMonitorManager(TimeSpan pollingRate, TimeSpan averagingPeriod)
        {
            PollingRate = pollingRate;

            // The check is strict, so equal periods are accepted and give a sample depth of 1.
            if (averagingPeriod.TotalMilliseconds < PollingRate.TotalMilliseconds)
            {
                Log.Error("Battery watchdog averaging period must be greater than the polling rate.");
                throw new ArgumentException("Battery watchdog averaging period must be greater than the polling rate.");
            }

            // Calculate how many samples we can have
            double sampleDepth = averagingPeriod.TotalMilliseconds/PollingRate.TotalMilliseconds;

            PowerSupplyStatusProvider = new DefaultPowerSupplyStatusProvider();
            _paused = true;
            _batteryMonitorMode = MonitorMode.Na;

            // The sample depth is truncated to int. Polling every 5 s over a 60 s period gives 12,
            // and over 64 s gives 12.8, which becomes 12.
            _batteryChargeMonitor = new BatteryChargeMonitor((int)sampleDepth);
            _batteryChargeMonitor.IsBatteryFaultedChanged += IsBatteryFaultedChangedHandler;

            _batteryDischargeMonitor = new BatteryDischargeMonitor((int)sampleDepth);
            _batteryDischargeMonitor.IsBatteryFaultedChanged += IsBatteryFaultedChangedHandler;

            // Power mode changes wake the worker from its poll sleep, so the new state is checked
            // without waiting out PollingRate.
            SystemEvents.PowerModeChanged += SystemEventsOnPowerModeChanged;
        }

        public TimeSpan PollingRate
        {
            get { return _pollingRate; }
            set
            {
                if (value == _pollingRate)
                {
                    return;
                }

                // The new rate applies from the worker's next sleep.
                lock (_locker)
                {
                    _pollingRate = value;
                }
            }
        }

        public IPowerSupplyStatusProvider PowerSupplyStatusProvider
        {
            get { return _powerSupplyStatusProvider; }
            set
            {
                if (value == _powerSupplyStatusProvider)
                {
                    return;
                }
                lock (_locker)
                {
                    _powerSupplyStatusProvider = value;
                }
            }
        }

        /// <summary>
        /// Initialize does nothing if a worker already exists, so a second Start only resumes.
        /// </summary>
        public void Start()
        {
            Initialize();
            Resume();
        }

        public void Pause()
        {
            ThrowIfNotInitialized();
            // The worker notices this only at the start of its next loop, so one more poll may
            // run.
            _paused = true;
        }

        /// <summary>
        /// The flag is cleared under the lock before the pulse, so a worker that has not reached
        /// its wait yet sees it cleared and does not wait.
        /// </summary>
        public void Resume()
        {
            // Throws until Start has created the worker, and throws again once a cancelled worker
            // has finished.
            ThrowIfNotInitialized();

            if (_paused)
            {
                lock (_locker)
                {
                    _paused = false;
                    Monitor.Pulse(_locker);
                }
            }
        }

        public void CancelAsync()
        {
            ThrowIfNotInitialized();

            if (_paused)
            {
                // A paused worker is blocked in Monitor.Wait on _locker and would never see the
                // cancellation.
                Resume();
            }

            _worker.CancelAsync();
            // Wakes the worker from its poll sleep so that it checks CancellationPending at once.
            NotifySleepingWorker();
        }

        public void AddDummyBatteryStatusProviderToMonitor(string batteryUniqueId, IBatteryStatusProvider statusProvider, int fullyChargedCapacity)
        {
            DummyDeviceManager.AddDummyBatteryStatusProvider(batteryUniqueId, statusProvider, fullyChargedCapacity);
        }

        public void RemoveDummyBatteryStatusProvider(string batteryUniqueId)
        {
            DummyDeviceManager.RemoveDummyBattery(batteryUniqueId);
        }

        protected virtual void OnIsBatteryFaultedChanged(IsBatteryFaultedChangedEventArgs e)
        {
            EventHandler<IsBatteryFaultedChangedEventArgs> handler = IsBatteryFaultedChanged;
            if (handler != null)
            {
                // The sender becomes this manager, not the monitor that raised the change.
                handler(this, new IsBatteryFaultedChangedEventArgs(e.CapacityConsumptionMismatch, e.MaxCapacityBatteryId, e.MaxConsumptionBatteryId ));
            }
        }

        private void SetDummyProviderForBattery(string uniqueId, IBatteryStatusProvider provider)
        {
            // Both monitors hold the batteries given to StarMonitoringBattery, so both are
            // searched; a miss in either one is ignored.
            _batteryChargeMonitor.TryToSetDummyProviderForBattery(provider, uniqueId);
            _batteryDischargeMonitor.TryToSetDummyProviderForBattery(provider, uniqueId);
        }

        private void StarMonitoringBattery(BatteryDevice batteryToMonitor)
        {
            Log.InfoFormat("{0}Start monitoring {1} (if not already monitored).", EventViewerLogginPrefix, batteryToMonitor.UniqueId);
            _batteryChargeMonitor.StarMonitoringBattery(batteryToMonitor);
            _batteryDischargeMonitor.StarMonitoringBattery(batteryToMonitor);
        }

        private void StopMonitoringBattery(BatteryDevice batteryToStopMonitor)
        {
            Log.InfoFormat("{0}Stop monitoring {1}.", EventViewerLogginPrefix, batteryToStopMonitor.UniqueId);
            _batteryChargeMonitor.StopMonitoringBattery(batteryToStopMonitor);
            _batteryDischargeMonitor.StopMonitoringBattery(batteryToStopMonitor);
        }

        private void WorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            while (!_worker.CancellationPending)
            {
                try
                {
                    if (_paused)
                    {
                        lock (_locker)
                        {
                            while (_paused)
                            {
                                // Loops on the flag rather than trusting a single wake-up; Resume
                                // clears it under this lock and then pulses.
                                Monitor.Wait(_locker);
                            }
                            // Histories from before the pause are dropped so they are not mixed
                            // with new samples.
                            ResetMonitor();
                        }
                    }

                    // The mode is updated first, because a switch resets both monitors and the
                    // battery sync below then refills them.
                    UpdateMonitorMode();

                    UpdateBatteriesToMonitor();

                    _currentBatteryMonitor.RefreshBatteries();
                    _currentBatteryMonitor.MonitorBatteries();
                }
                catch (Exception exception)
                {
                    // An error ends only this poll; the loop keeps running.
                    Log.WarnFormat(exception, "{0}Worker error", EventViewerLogginPrefix);
                }

                lock (_notifier)
                {
                    // Sleeps for PollingRate in milliseconds unless NotifySleepingWorker pulses
                    // first.
                    Monitor.Wait(_notifier, PollingRate.TotalMilliseconds.ToInt32());
                }
            }

            _worker.DoWork -= WorkerOnDoWork;
            // Clearing the worker lets a later Start create a new one.
            _worker = null;
            e.Cancel = true;
        }

        private void Initialize()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true,
                    WorkerReportsProgress = false
                };
                _worker.DoWork += WorkerOnDoWork;
                // Runs before the worker starts so that _currentBatteryMonitor is set. On the
                // first Start the mode is Na, so this call always switches.
                UpdateMonitorMode();
                _worker.RunWorkerAsync();
            }
        }

        private void ThrowIfNotInitialized()
        {
            if (_worker == null)
            {
                throw new InvalidOperationException("The monitor must be started before this method can be called!");
            }
        }

        private void UpdateMonitorMode()
        {
            MonitorMode newMode;
            lock (_locker)
            {
                // Only Offline selects discharge mode; any other status means charge mode.
                newMode = PowerSupplyStatusProvider.PowerSupplyStatus == PowerSupplyStatus.Offline ? MonitorMode.DischargeMode : MonitorMode.ChargeMode;
            }

            if (_batteryMonitorMode == newMode)
            {
                return;
            }

            _batteryMonitorMode = newMode;
            Log.InfoFormat("{0}Changed mode to {1}.", EventViewerLogginPrefix, _batteryMonitorMode);

            // Both monitors are cleared on a switch, so the new one starts with empty histories
            // and no fault.
            ResetMonitor();

            switch (_batteryMonitorMode)
            {
                case MonitorMode.ChargeMode:
                    _currentBatteryMonitor = _batteryChargeMonitor;
                    break;
                case MonitorMode.DischargeMode:
                    _currentBatteryMonitor = _batteryDischargeMonitor;
                    break;
            }
        }

        private void UpdateBatteriesToMonitor()
        {
            // Only devices reporting IsValid count as present.
            List<BatteryDevice> realBatteries = DeviceManager.EnumerateBatteryDeviceInformationSet()
                                                             .Where(battery => battery.IsValid)
                                                             .ToList();

            List<BatteryDevice> dummyBatteries = DummyDeviceManager.EnumerateDummyBatteries(realBatteries);


            var allBatteries = new List<BatteryDevice>();
            allBatteries.AddRange(realBatteries);
            allBatteries.AddRange(dummyBatteries);


            // After a reset the monitors are empty, so any connected battery makes this true on
            // the next poll; with no batteries connected nothing changes.
            if (BatteryConfigurationHasChanged(allBatteries))
            {
                int numberOfBatteries = realBatteries.Count + dummyBatteries.Count;
                Log.InfoFormat("{0}Number of connected batteries changed to {1}.", EventViewerLogginPrefix, numberOfBatteries);
                StopMonitoringRemovedBatteries(allBatteries);

                foreach (BatteryDevice battery in realBatteries)
                {
                    StarMonitoringBattery(battery);
                }

                // Providers are applied after the real batteries are added and before the dummy
                // ones, so only batteries already monitored at this point are matched by UniqueId.
                Dictionary<string, IBatteryStatusProvider> dummyBatteryStatusProviders = DummyDeviceManager.EnumerateDummyBatteryStatusProviders();
                foreach (KeyValuePair<string, IBatteryStatusProvider> batteryProvider in dummyBatteryStatusProviders)
                {
                    SetDummyProviderForBattery(batteryProvider.Key, batteryProvider.Value);
                }
                
                foreach (BatteryDevice battery in dummyBatteries)
                {
                    StarMonitoringBattery(battery);
                }
            }
        }

        private bool BatteryConfigurationHasChanged(ICollection<BatteryDevice> allPresentBatteries)
        {
            // Before any mode is chosen there is no monitored set to compare against.
            if (_currentBatteryMonitor == null)
            {
                return false;
            }

            bool hasChanged = false;

            List<BatteryDevice> monitoredBatteries = _currentBatteryMonitor.MonitoredBatteries;
            if (monitoredBatteries.Count != allPresentBatteries.Count)
            {
                hasChanged = true;
            }

            foreach (BatteryDevice monitoredBattery in monitoredBatteries)
            {
                // Example: with A and B monitored and A and C present, the counts match, but B is
                // missing, so the result is true.
                if (!allPresentBatteries.Contains(monitoredBattery))
                {
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        private void StopMonitoringRemovedBatteries(IEnumerable<BatteryDevice> allPresentBatteries)
        {
            if (_currentBatteryMonitor == null)
            {
                return;
            }

            List<BatteryDevice> monitoredBatteries = _currentBatteryMonitor.MonitoredBatteries;
            // Except compares by BatteryDevice equality. The list is a copy, so removing batteries
            // from the monitors inside this loop is allowed.
            foreach (BatteryDevice monitoredBattery in monitoredBatteries.Except(allPresentBatteries))
            {
                StopMonitoringBattery(monitoredBattery);
            }
        }

        /// <summary>
        /// Both monitors share this handler; it logs the new state and re-raises it.
        /// </summary>
        private void IsBatteryFaultedChangedHandler(object sender, IsBatteryFaultedChangedEventArgs e)
        {
            if (e.CapacityConsumptionMismatch)
            {
                Log.WarnFormat("{0}Battery error!", EventViewerLogginPrefix);    
            }
            else
            {
                Log.InfoFormat("{0}Battery error resolved.", EventViewerLogginPrefix);
            }
            
            OnIsBatteryFaultedChanged(e);
        }

        private void ResetMonitor()
        {
            Log.InfoFormat("{0}Reset monitor.", EventViewerLogginPrefix);
            _batteryChargeMonitor.ResetMonitor();
            // Resetting may raise a fault-cleared event through this manager's handler if a
            // monitor was faulted.
            _batteryDischargeMonitor.ResetMonitor();
        }

        private void SystemEventsOnPowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            NotifySleepingWorker();
        }

        private void NotifySleepingWorker()
        {
            lock (_notifier)
            {
                // A pulse with no worker waiting is not kept, so it only shortens a sleep already
                // in progress.
                Monitor.Pulse(_notifier);
            }
        }
    }
}
