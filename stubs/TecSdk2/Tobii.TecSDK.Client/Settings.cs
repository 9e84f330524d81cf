// Stand-in for the eye-tracker client SDK version 2, which cannot be had here: stored client
// settings, the user profile and calibration. Client settings are handed out and taken back as
// copies, so a change counts only once it is updated.
namespace Tobii.TecSDK.Client
{
    public static class Settings
    {
        private static readonly ClientSettingsStore Client = new ClientSettingsStore();
        private static readonly UserSettingsStore User = new UserSettingsStore();

        public static ClientSettingsStore CurrentClient
        {
            get { return Client; }
        }

        public static UserSettingsStore CurrentUser
        {
            get { return User; }
        }
    }

    public class ClientSettings
    {
        public bool PubliclyVisible { get; set; }
    }

    public class ClientSettingsStore
    {
        private ClientSettings stored = new ClientSettings();

        public ClientSettings GetSettings()
        {
            return new ClientSettings { PubliclyVisible = stored.PubliclyVisible };
        }

        public void UpdateSettings(ClientSettings settings)
        {
            stored = new ClientSettings { PubliclyVisible = settings.PubliclyVisible };
        }
    }

    public class UserSettingsStore
    {
        private readonly UserProfile profile = new UserProfile();

        public UserProfile GetProfile()
        {
            return profile;
        }
    }

    public class UserProfile
    {
        private readonly CalibrationSettings calibrationSettings = new CalibrationSettings();

        public CalibrationSettings CalibrationSettings
        {
            get { return calibrationSettings; }
        }
    }

    public class CalibrationSettings
    {
        public bool ShowResultDialog { get; set; }
    }

    public static class Calibration
    {
        /// <summary>
        /// The settings the last calibration ran with; null before any calibration.
        /// </summary>
        public static CalibrationSettings LastCalibrationSettings { get; private set; }

        public static void Calibrate(CalibrationSettings settings)
        {
            LastCalibrationSettings = new CalibrationSettings { ShowResultDialog = settings.ShowResultDialog };
        }
    }
}
