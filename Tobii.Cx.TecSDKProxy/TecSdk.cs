/*
 * Exposes the static SDK client and its interaction, calibration and track-status facilities
 * through an instance of ITecSdk. Init, Close and StartServerProcess catch exceptions and log them
 * instead of throwing. Callers learn the outcome from the IsInitialized and IsConnectedToTracker
 * flags, which read the client's live state. Setting IsPubliclyVisible saves the client settings
 * at once.
 */
using System;
using Tobii.Cx.TecSDK.Common;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.TecSDK.Client.Utilities;
using InteractionMode = Tobii.TecSDK.Core.Interaction.InteractionMode;
using CalibSettings = Tobii.TecSDK.Core.Calibration.CalibSettings;

namespace Tobii.Cx.TecSDKProxy
{
    public sealed class TecSdk : ITecSdk
    {
        #region ITecSdk implementation

        public bool Init(string applicationName)
        {
            try
            {
                // Skipping Init when the client is already initialized makes repeated calls
                // harmless. The return value is read back from the client state, so a call that
                // failed and was logged returns false.
                if (!IsInitialized)
                    TecClient.Init(applicationName);
            }
            catch (Exception e)
            {
                Log.Error("An error occured when trying to start the TecSDK client framework.", e);
            }

            return IsInitialized;
        }

        public void Close()
        {
            try
            {
                // Close runs with no initialization check, and any exception it throws is logged
                // and swallowed.
                TecClient.Close();
            }
            catch (Exception e)
            {
                Log.Error("An error occured when trying to gracefully close the TecSDK client framework.", e);
            }
        }

        public bool IsInitialized { get { return TecClient.IsInitialized; } }

        public bool IsConnectedToTracker { get { return TecClient.IsConnectedToTracker; } }

        public void StartServerProcess()
        {
            try
            {
                // The server is started only when it is not already running, so calling this while
                // it runs does nothing.
                if (!TecClient.IsServerRunning)
                {
                    Log.Info("Starting TecSDK server process.");

                    TecClient.StartServerProcess(false);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to restart TecSDK server process, attempting to kill and then restart process.", e);
            }
        }


        /// <summary>
        /// Toggles pausing of user interaction with the tracker.
        /// </summary>
        public void TogglePause()
        {
            // Only None and Intelligent swap with each other; the toggle leaves any other
            // interaction mode unchanged.
            if (Interaction.InteractionMode == InteractionMode.None)
                Interaction.InteractionMode = InteractionMode.Intelligent;
            else if (Interaction.InteractionMode == InteractionMode.Intelligent)
                Interaction.InteractionMode = InteractionMode.None;
        }

        public void DoCalibration()
        {
            // The current settings are read, adjusted and passed back to Calibrate.
            CalibSettings calibSettings = Calibration.Settings;
            // Always shows the calibration result dialog in this example.
            calibSettings.ShowResultDialog = true;
            calibSettings.Recalibrate = false;

            // Starts a calibration.
            Calibration.Calibrate(calibSettings);
        }

        public void ToggleTrackStatus()
        {
            // Toggles viualization of tracking statuc in the system.
            if (TrackStatus.IsVisible)
                TrackStatus.Hide();
            else
                TrackStatus.Show();
        }

        public bool IsPubliclyVisible
        {
            get
            {
                return TecClient.ClientSettings.PubliclyVisible;
            }

            set
            {
                TecClient.ClientSettings.PubliclyVisible = value;
                // Saving right after the assignment persists the change at once, while the getter
                // reads only the in-memory setting.
                TecClient.SettingsManager.Save();
            }
        }

        #endregion
    }
}
