using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using Microsoft.Win32;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    public static class MiscUtils
    {
        /// <summary>
        /// The safety choices are the current user's, kept under HKCU, which a standard user can write.
        /// </summary>
        private const string SettingsRegistrySubKey = @"SOFTWARE\Tobii\C-Series\Hardware Options";
        private const string SafetyShowPageOnStartupValueName = "SafetyShowPageOnStartup";
        private const string SafetySaveChangesForFutureSessionsValueName = "SafetySaveChangesForFutureSessions";

        /// <summary>
        /// The folder shared by the programs of every user, for example
        /// C:\ProgramData\Tobii\C-Series. It is not created here.
        /// </summary>
        public static string AppDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "C-Series"); }
        }

        /// <summary>
        /// True until someone turns it off.
        /// </summary>
        public static bool SafetyShowPageOnStartup
        {
            get { return ReadSetting(SafetyShowPageOnStartupValueName, true); }
            set { WriteSetting(SafetyShowPageOnStartupValueName, value); }
        }

        /// <summary>
        /// False until someone turns it on.
        /// </summary>
        public static bool SafetySaveChangesForFutureSessions
        {
            get { return ReadSetting(SafetySaveChangesForFutureSessionsValueName, false); }
            set { WriteSetting(SafetySaveChangesForFutureSessionsValueName, value); }
        }

        /// <summary>
        /// A missing, unreadable or unparsable value gives defaultValue.
        /// </summary>
        private static bool ReadSetting(string valueName, bool defaultValue)
        {
            var result = defaultValue;
            try
            {
                using (var reg = new RegistryHelper(RegistryHive.CurrentUser, SettingsRegistrySubKey))
                {
                    bool value;
                    if (Boolean.TryParse(reg.ReadKey(valueName), out value))
                    {
                        result = value;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(ex, "Failed to read {0} from the registry.", valueName);
            }
            return result;
        }

        private static void WriteSetting(string valueName, bool value)
        {
            try
            {
                using (var reg = new RegistryHelper(RegistryHive.CurrentUser, SettingsRegistrySubKey))
                {
                    reg.WriteKey(valueName, value);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(ex, "Failed to write {0} to the registry.", valueName);
            }
        }

        public static bool IsUserAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// A deep copy of a [Serializable] object graph; null gives null.
        /// </summary>
        public static object Clone(object source)
        {
            if (source == null)
            {
                return null;
            }

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }
    }
}
