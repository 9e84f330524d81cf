using System;
using Microsoft.Win32;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    /// <summary>
    /// Reads and writes the values of one subkey of a registry hive. The subkey is opened on first
    /// use and created by the first write; Dispose closes it.
    /// </summary>
    public sealed class RegistryHelper : IDisposable
    {
        private readonly RegistryKey _baseKey;
        private readonly string _subKeyName;
        private RegistryKey _subKey;
        private bool _writable;

        public RegistryHelper(RegistryHive hive, string subKeyName)
        {
            _baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            _subKeyName = subKeyName;
        }

        /// <summary>
        /// The value as text, or null when the subkey or the value does not exist.
        /// </summary>
        public string ReadKey(string valueName)
        {
            if (_subKey == null)
            {
                _subKey = _baseKey.OpenSubKey(_subKeyName, false);
            }
            if (_subKey == null)
            {
                return null;
            }
            var value = _subKey.GetValue(valueName);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Stores the value as a string (true is read back as "True").
        /// </summary>
        public void WriteKey(string valueName, object value)
        {
            if (!_writable)
            {
                if (_subKey != null)
                {
                    _subKey.Close();
                }
                _subKey = _baseKey.CreateSubKey(_subKeyName);
                _writable = true;
            }
            _subKey.SetValue(valueName, Convert.ToString(value), RegistryValueKind.String);
        }

        public void Dispose()
        {
            if (_subKey != null)
            {
                _subKey.Close();
                _subKey = null;
            }
            _baseKey.Close();
        }
    }
}
