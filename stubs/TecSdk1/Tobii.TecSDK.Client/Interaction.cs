// Stand-in for the eye-tracker client SDK version 1, which cannot be had here: interaction mode,
// track status window and calibration.
using Tobii.TecSDK.Core.Calibration;
using Tobii.TecSDK.Core.Interaction;

namespace Tobii.TecSDK.Client.Utilities
{
    public static class Interaction
    {
        static Interaction()
        {
            InteractionMode = InteractionMode.Intelligent;
        }

        public static InteractionMode InteractionMode { get; set; }
    }

    public static class TrackStatus
    {
        public static bool IsVisible { get; private set; }

        public static void Show()
        {
            IsVisible = true;
        }

        public static void Hide()
        {
            IsVisible = false;
        }
    }

    public static class Calibration
    {
        private static readonly CalibSettings CurrentSettings = new CalibSettings { Recalibrate = true };

        public static CalibSettings Settings
        {
            get { return CurrentSettings; }
        }

        /// <summary>
        /// The settings the last calibration ran with; null before any calibration.
        /// </summary>
        public static CalibSettings LastCalibrationSettings { get; private set; }

        public static void Calibrate(CalibSettings settings)
        {
            LastCalibrationSettings = new CalibSettings { ShowResultDialog = settings.ShowResultDialog, Recalibrate = settings.Recalibrate };
        }
    }
}
