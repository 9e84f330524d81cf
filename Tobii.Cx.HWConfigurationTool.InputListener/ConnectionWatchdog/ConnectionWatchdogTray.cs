using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Constants;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.Configuration;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.InputListener.ConnectionWatchdog
{
    /// <summary>
    /// Handles the notifications and eye tracker restarts used for connection watchdog.
    /// </summary>
    internal class ConnectionWatchdogTray
    {
        /// <summary>
        /// This is a verbatim string, so each doubled backslash stays doubled in the key path.
        /// </summary>
        private const string WatchdogRegistrySubKey = @"SOFTWARE\\Tobii\\C-Series\\CEye Connection Watchdog";
        private const string WatchdogRegistryEnabledKey = "Enabled";

        NotifierWindow _notifierWindow;

        /// <summary>
        /// Held for a whole power cycle, so a second restart waits for the first to finish.
        /// </summary>
        private static readonly object RestartLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionWatchdogTray()
        {
            // The Enabled value is written as true only when it is missing or empty, so an
            // explicit user setting is kept.
            LoadDefaultRegistryEntries();
        }

        /// <summary>
        /// Attempt to restart the eye tracker if it is allowed.
        /// </summary>
        public void PerformEyeTrackerRestart()
        {
            // A request can come in while a previous power cycle is still running; the second
            // cycle waits for the first.
            Log.Debug("Eye tracker restart request received, attempt restart");
            if (IsEyeTrackerRestartAllowed)
            {
                ShowNotification("TrayApplication_RestartEyeTrackerMessage");
                // The power cycle sleeps 1.5 seconds, so it runs on a pool thread to keep the UI
                // thread free. The notice is shown first, on the calling thread.
                ThreadPool.QueueUserWorkItem(
                   o => { lock (RestartLock) { RestartEyeTracker(); } });
            }
            else
            {
                Log.Debug("Eye tracker restart request ignored");
            }
        }

        /// <summary>
        /// Is the watchdog enabled
        /// </summary>
        public bool IsEyeTrackerRestartAllowed
        {
            get
            {
                bool watchdogEnabled = true;

                using (var reg = new RegistryHelper(RegistryHive.CurrentUser, WatchdogRegistrySubKey))
                {
                    try
                    {
                        var val = reg.ReadKey(WatchdogRegistryEnabledKey);
                        if (val != null)
                        {
                            // TryParse sets the out value to false when parsing fails, so an
                            // unparsable non-null value disables the watchdog.
                            Boolean.TryParse(val, out watchdogEnabled);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to watchdog enabled state from registry", ex);
                    }
                }

                // Restart is refused when the registry value is present and reads "false", or when
                // any configured override process is running. A missing or unparsable value leaves
                // the default of true, and a read failure is only logged.
                return watchdogEnabled && !CEyeRestartOverrideProcessIsRunning;
            }
        }

        public void ShowNotification(string resourceName)
        {
            //close any old notifier windows
            if (_notifierWindow != null)
            {
                _notifierWindow.Close();
                _notifierWindow = null;
            }

            _notifierWindow = new NotifierWindow();

            //set message from resource
            if (!string.IsNullOrEmpty(resourceName))
            {
                _notifierWindow.ChangeMessageByResource(resourceName);
            }
            _notifierWindow.Show();

            _notifierWindow.Notify();
        }

        private static void LoadDefaultRegistryEntries()
        {
            using (var reg = new RegistryHelper(RegistryHive.CurrentUser, WatchdogRegistrySubKey))
            {
                try
                {
                    var val = reg.ReadKey(WatchdogRegistryEnabledKey);
                    if (string.IsNullOrEmpty(val))
                    {
                        reg.WriteKey(WatchdogRegistryEnabledKey, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to load watchdog enabled state from registry", ex);
                }
            }
        }

        /// <summary>
        /// Restart the eye tracker
        /// </summary>
        private static void RestartEyeTracker()
        {
            // If we aren;t connected to CxSerice then connect for the duration of the operation
            var serviceConnectLocal = false;
            // The connection is opened only when none exists, and serviceConnectLocal records
            // that, so the finally block closes only a connection this method opened.
            if (!CxApi.Instance.IsConnected)
            {
                ServiceConnectUtils.ConnectCxApi(new List<PowerBoardSetting>(), false, false);
                serviceConnectLocal = true;
            }

            // We should be connected to CxService.
            if (CxApi.Instance.IsConnected)
            {
                try
                {
                    Log.Warn("Cycling power to eye tracker");

                    // Power off
                    CxApi.Instance.ExternalPowerMode = (short)ConfigurationConstants.ExternalPowerMode.Off;

                    // Allow time for eye tracker hardware to power down
                    Thread.Sleep(1500);

                    // Power on
                    CxApi.Instance.ExternalPowerMode = (short)ConfigurationConstants.ExternalPowerMode.On;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to restart eye tracker.", ex);
                }
                finally
                {
                    // An existing shared connection is left open for its owner.
                    if (serviceConnectLocal)
                    {
                        CxApi.Instance.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        ///  Adding support connection watchdog disabling. If any of the configured override processes is running then the watchdog is disabled.
        /// </summary>
        /// <returns>TRUE if an override process is running, FALSE otherwise</returns>
        static bool CEyeRestartOverrideProcessIsRunning
        {
            get
            {
                Log.Debug("Enter Procedure: CheckForCEyeRestartOverrideProcesses");

                // Any one configured process that is running is enough to return true. An empty
                // collection yields false.
                ProcessCollection processCollection = ProcessConfigurationHelper.GetCollectionInProcessSection("CEyeRestartOverrideProcesses");
                foreach (ProcessElement process in processCollection)
                {
                    // A match is by process name in any session, not only the current one.
                    if (Process.GetProcessesByName(process.ProcessName).Length > 0)
                    {
                        Log.Debug("Exit Procedure: CheckForCEyeRestartOverrideProcesses - Result: True");
                        return true;
                    }
                }

                Log.Debug("Exit Procedure: CheckForCEyeRestartOverrideProcesses - Result: False");

                return false;
            }
        }


    }
}
