// Stand-in for the eye-tracker client SDK version 2, which cannot be had here: the client
// framework, its interaction mode and the tracker. It plays a tracker that is connected while the
// client is initialised.
namespace Tobii.TecSDK.Client
{
    public enum InteractionMode
    {
        Passive,
        Active,
        Invisible
    }

    public static class TecClient
    {
        static TecClient()
        {
            InteractionMode = InteractionMode.Active;
        }

        public static bool IsInitialized { get; private set; }

        public static string ApplicationName { get; private set; }

        public static InteractionMode InteractionMode { get; set; }

        public static void Init(string applicationName)
        {
            ApplicationName = applicationName;
            IsInitialized = true;
        }

        public static void Close()
        {
            IsInitialized = false;
        }
    }

    public static class EyeTracker
    {
        public static bool IsConnected
        {
            get { return TecClient.IsInitialized; }
        }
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
}
