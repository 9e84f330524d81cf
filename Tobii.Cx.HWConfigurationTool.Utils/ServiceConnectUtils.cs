/*
 * Connects the client singletons UtilityApi, LicensingApi and CxApi, retrying each one up to
 * MaxConnectionAttempts times with a fixed pause after every failed attempt. Each public method
 * returns at once if its API already reports IsConnected; otherwise it starts a private recursive
 * helper at attempt 1. Each failed Connect call is logged as a warning, followed by a sleep and a
 * recursive call with the next attempt number. When the count passes the limit, the helper logs
 * the failure and shows a localized error box. For UtilityApi and LicensingApi it then ends the
 * process; for CxApi both the message and the exit can be turned off by the caller.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Resources;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    public class ServiceConnectUtils
    {
        /// <summary>
        /// Attempts are numbered from 1. Attempts 1, 2 and 3 call Connect, and a call with attempt
        /// 4 takes the give-up branch.
        /// </summary>
        private const int MaxConnectionAttempts = 3;
        /// <summary>
        /// Used both as the pause after a failed attempt and as the wait before the process is
        /// killed.
        /// </summary>
        private const int MsBetweenConnectionAttempts = 1000;

        public static void ConnectUtilityApi()
        {
            if (!UtilityApi.Instance.IsConnected)
                ConnectUtilityApi(1, MsBetweenConnectionAttempts);
        }

        /// <summary>
        /// Connects through recursion rather than a loop. With three failures the calls run with
        /// attempts 1, 2, 3 and 4, sleeping about 1000 ms after each of the first three. A
        /// successful Connect returns at once, and the result unwinds back through the earlier
        /// calls.
        /// </summary>
        private static void ConnectUtilityApi(int connectionAttempt, int sleepBetweenConnectionAttempts)
        {
            if (connectionAttempt > MaxConnectionAttempts)
            { // Give up.
                Log.Fatal("Failed to connect to UtilityApi");
                MessageBox.Show(LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_CouldNotConnect"), LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_Title"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Info("Exiting...");
                // The process waits for its own exit, which cannot happen while this thread is
                // blocked. The call therefore acts as a pause of up to MsBetweenConnectionAttempts
                // before Kill ends the process abruptly, without a normal application shutdown.
                System.Diagnostics.Process.GetCurrentProcess().WaitForExit(MsBetweenConnectionAttempts);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

            Log.InfoFormat("Connecting to UtilityApi, attempt {0}.", connectionAttempt);
            try
            {
                UtilityApi.Instance.Connect();
            }
            catch (Exception e)
            {
                Log.WarnFormat(e, "Failed to connect to UtilityApi, attempt {0}.", connectionAttempt);
                // Thread.Sleep blocks the calling thread. If this runs on the UI thread, the
                // window stops responding for about a second per failed attempt.
                Thread.Sleep(sleepBetweenConnectionAttempts);
                ConnectUtilityApi(connectionAttempt + 1, sleepBetweenConnectionAttempts);
            }
        }

        public static void ConnectLicensingApi()
        {
            if (!LicensingApi.Instance.IsConnected)
                ConnectLicensingApi(1, MsBetweenConnectionAttempts);
        }

        private static void ConnectLicensingApi(int connectionAttempt, int sleepBetweenConnectionAttempts)
        {
            if (connectionAttempt > MaxConnectionAttempts)
            { // Give up.
                Log.Fatal("Failed to connect to LicensingApi");
                MessageBox.Show(LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_CouldNotConnect"), LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_Title"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Info("Exiting...");
                System.Diagnostics.Process.GetCurrentProcess().WaitForExit(MsBetweenConnectionAttempts);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

            Log.InfoFormat("Connecting to LicensingApi, attempt {0}.", connectionAttempt);
            // Unlike the UtilityApi helper, this one checks IsConnected again on every attempt, so
            // an attempt is skipped if the connection came up in the meantime.
            if (!LicensingApi.Instance.IsConnected)
            {
                try
                {
                    LicensingApi.Instance.Connect();
                }
                catch (Exception e)
                {
                    Log.WarnFormat(e, "Failed to connect to LicensingApi, attempt {0}.", connectionAttempt);
                    Thread.Sleep(sleepBetweenConnectionAttempts);
                    ConnectLicensingApi(connectionAttempt + 1, sleepBetweenConnectionAttempts);
                }
            }
        }

        /// <summary>
        /// Uses the stricter behaviour: show the error box and end the process after the last
        /// failed attempt.
        /// </summary>
        public static void ConnectCxApi(System.Collections.Generic.IList<PowerBoardSetting> settings)
        {
            ConnectCxApi(settings, true, true);
        }

        public static void ConnectCxApi(System.Collections.Generic.IList<PowerBoardSetting> settings, bool showMessageOnFailure, bool exitApplicationOnFailure)
        {
            if (!CxApi.Instance.IsConnected)
                ConnectCxApi(settings, 1, MsBetweenConnectionAttempts, showMessageOnFailure, exitApplicationOnFailure);
        }

        /// <summary>
        /// If both flags are false, a final failure is only logged and the method returns normally.
        /// The caller must then read CxApi.Instance.IsConnected to find out whether the connection
        /// worked.
        /// </summary>
        private static void ConnectCxApi(System.Collections.Generic.IList<PowerBoardSetting> settings, int connectionAttempt, int sleepBetweenConnectionAttempts, bool showMessageOnFailure, bool exitApplicationOnFailure)
        {
            if (connectionAttempt > MaxConnectionAttempts)
            {   // Give up.
                Log.Error("Failed to connect to CxApi in " + MaxConnectionAttempts.ToString() + " attempts.");
                if (showMessageOnFailure)
                    MessageBox.Show(LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_CouldNotConnect"), LocalizedResourceManager.GetTranslation("ConnectToServiceMessageBox_Title"),
                                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (exitApplicationOnFailure)
                {
                    Log.Info("Exiting...");
                    System.Diagnostics.Process.GetCurrentProcess().WaitForExit(MsBetweenConnectionAttempts);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                // Without this return, the give-up branch would go on to call Connect again with
                // the same settings.
                return;
            }

            Log.InfoFormat("Connecting to CxApi, attempt {0}.", connectionAttempt);
            try
            {
                CxApi.Instance.Connect(settings);
            }
            catch (Exception e)
            {
                Log.WarnFormat(e, "Failed to connect to CxApi, attempt {0}.", connectionAttempt);
                Thread.Sleep(sleepBetweenConnectionAttempts);
                ConnectCxApi(settings, connectionAttempt + 1, sleepBetweenConnectionAttempts, showMessageOnFailure, exitApplicationOnFailure);
            }
        }
    }
}
