// Stand-in for the eye-tracker client SDK version 1, which cannot be had here: the client
// framework. It plays an attached tracker, reached once the client is initialised and the server
// process runs.
namespace Tobii.TecSDK.Client.Utilities
{
    public static class TecClient
    {
        private static readonly ClientSettings Settings = new ClientSettings();
        private static readonly SettingsManager Manager = new SettingsManager(Settings);

        public static bool IsInitialized { get; private set; }

        public static string ApplicationName { get; private set; }

        public static bool IsServerRunning { get; private set; }

        public static bool IsConnectedToTracker
        {
            get { return IsInitialized && IsServerRunning; }
        }

        public static ClientSettings ClientSettings
        {
            get { return Settings; }
        }

        public static SettingsManager SettingsManager
        {
            get { return Manager; }
        }

        public static void Init(string applicationName)
        {
            ApplicationName = applicationName;
            IsInitialized = true;
        }

        public static void Close()
        {
            IsInitialized = false;
        }

        public static void StartServerProcess(bool restart)
        {
            IsServerRunning = true;
        }
    }

    public class ClientSettings
    {
        public bool PubliclyVisible { get; set; }
    }

    /// <summary>
    /// Saves the client settings; the saved copy stands for what the SDK would write to disk.
    /// </summary>
    public class SettingsManager
    {
        private readonly ClientSettings current;

        internal SettingsManager(ClientSettings current)
        {
            this.current = current;
            SavedSettings = new ClientSettings();
        }

        public ClientSettings SavedSettings { get; private set; }

        public void Save()
        {
            SavedSettings = new ClientSettings { PubliclyVisible = current.PubliclyVisible };
        }
    }
}
