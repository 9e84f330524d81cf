/*
 * Declares a battery monitor: the list of batteries it watches, calls to start or stop watching
 * one, and a way to swap in a status provider for the battery with a given unique ID, which
 * reports by its result whether it took. It also offers refresh and reset calls and the
 * IsBatteryFaultedChanged event.
 */
using System;
using System.Collections.Generic;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// A fault check over the monitored batteries, as driven by BatteryMonitorManager.
    /// </summary>
    public interface IBatteryMonitor
    {
        event EventHandler<IsBatteryFaultedChangedEventArgs> IsBatteryFaultedChanged;

        List<BatteryDevice> MonitoredBatteries { get; }

        void MonitorBatteries();
        void StarMonitoringBattery(BatteryDevice batteryToMonitor);
        void StopMonitoringBattery(BatteryDevice batteryToStopMonitor);
        bool TryToSetDummyProviderForBattery(IBatteryStatusProvider provider, string uniqueId);
        void RefreshBatteries();
        void ResetMonitor();
    }
}
