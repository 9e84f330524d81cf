using System.Collections;
using System.Globalization;
using System.Resources;
using System.Windows;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources
{
    /// <summary>
    /// The texts of the programs, read from the string table compiled into this assembly
    /// (LocalizedResourceManager.resx, English). A culture without a table of its own falls back to
    /// English, and a key without a text gives the key itself.
    /// </summary>
    public static class LocalizedResourceManager
    {
        private static readonly ResourceManager Strings = new ResourceManager(typeof(LocalizedResourceManager));

        /// <summary>
        /// Null until ApplyResources names one; the current UI culture is used meanwhile.
        /// </summary>
        private static CultureInfo _culture;

        private static CultureInfo Culture
        {
            get { return _culture ?? CultureInfo.CurrentUICulture; }
        }

        public static string GetTranslation(string key)
        {
            var text = Strings.GetString(key, Culture);
            if (text == null)
            {
                Log.WarnFormat("No text for the resource key '{0}'.", key);
                return key;
            }
            return text;
        }

        public static void ApplyResources(ResourceDictionary resources)
        {
            ApplyResources(CultureInfo.CurrentUICulture, resources);
        }

        /// <summary>
        /// Makes culture the one GetTranslation reads, and copies the text of every key in the
        /// table into resources, replacing what it held under that key.
        /// </summary>
        public static void ApplyResources(CultureInfo culture, ResourceDictionary resources)
        {
            _culture = culture;
            var table = Strings.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            foreach (DictionaryEntry entry in table)
            {
                var key = (string)entry.Key;
                resources[key] = GetTranslation(key);
            }
        }
    }
}
