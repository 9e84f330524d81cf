/*
 * Forwards each ITecSdk call to the static TecSDK client API: TecClient for startup, shutdown and
 * interaction mode, EyeTracker for connection state, plus Calibration, TrackStatus and
 * current-client settings. The class holds no state of its own, so every property reads the
 * client's state live. Init and Close log exceptions instead of throwing, and Init reports success
 * through the IsInitialized value it returns.
 */
using System;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.TecSDK.Common;
using Tobii.TecSDK.Client;

namespace Tobii.Cx.TecSDK2Proxy
{
    public sealed class TecSdk : ITecSdk
    {
        public bool Init(string applicationName)
        {
            try
            {
                // Skipping TecClient.Init when already initialized makes repeated Init calls
                // return true without starting the client again.
                if (!IsInitialized)
                {
                    TecClient.Init(applicationName);
                }
            }
            catch (Exception exception)
            {
                Log.Error("An error occured when trying to start the TecSDK client framework.", exception);
            }
            // Reads the state after the attempt, so an Init that threw or failed yields false
            // rather than an exception.
            return IsInitialized;
        }

        public void Close()
        {
            try
            {
                TecClient.Close();
            }
            catch (Exception exception)
            {
                Log.Error("An error occured when trying to gracefully close the TecSDK client framework.", exception);
            }
        }

        public bool IsInitialized
        {
            get
            {
                return TecClient.IsInitialized;
            }
        }

        public bool IsConnectedToTracker
        {
            get
            {
                return EyeTracker.IsConnected;
            }
        }

        public void StartServerProcess()
        {
        }

        public void TogglePause()
        {
            // Invisible mode is left alone; only Passive and Active swap, and any other mode is
            // also left unchanged.
            if (TecClient.InteractionMode == InteractionMode.Invisible)
            {
                return;
            }

            if (TecClient.InteractionMode == InteractionMode.Passive)
            {
                TecClient.InteractionMode = InteractionMode.Active;
            }
            else if (TecClient.InteractionMode == InteractionMode.Active)
            {
                TecClient.InteractionMode = InteractionMode.Passive;
            }
        }

        public void DoCalibration()
        {
            var settings = Tobii.TecSDK.Client.Settings.CurrentUser.GetProfile().CalibrationSettings;
            // Turns on the result dialog in the profile's calibration settings before they are
            // handed to Calibrate.
            settings.ShowResultDialog = true;
            Tobii.TecSDK.Client.Calibration.Calibrate(settings);
        }

        public void ToggleTrackStatus()
        {
            if (Tobii.TecSDK.Client.TrackStatus.IsVisible)
            {
                Tobii.TecSDK.Client.TrackStatus.Hide();
            }
            else
            {
                Tobii.TecSDK.Client.TrackStatus.Show();
            }
        }

        public bool IsPubliclyVisible
        {
            set 
            { 
                // Reads the full client settings, changes one flag and writes them all back, so
                // the other settings keep their current values.
                var clientSettings = Tobii.TecSDK.Client.Settings.CurrentClient.GetSettings();
                clientSettings.PubliclyVisible = value;
                Tobii.TecSDK.Client.Settings.CurrentClient.UpdateSettings(clientSettings);
            }
            get 
            { 
                return Tobii.TecSDK.Client.Settings.CurrentClient.GetSettings().PubliclyVisible;
            }
        }
    }
}
