namespace Tobii.Cx.HWConfigurationTool.Properties
{
    using System.Configuration;

    /// <summary>
    /// The culture choices read by HWConfigurationToolWindow.CulturePreference: one per user, kept in
    /// the user's settings file, and one per application, from App.config. Both are empty by
    /// default, which leaves the choice to the Windows user locale.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentUserCulture
        {
            get { return (string)this["CurrentUserCulture"]; }
            set { this["CurrentUserCulture"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string ApplicationCulture
        {
            get { return (string)this["ApplicationCulture"]; }
        }
    }
}
