using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Tobii.Cx.Common;
using Tobii.Cx.Service.PowerBoard;
using Tobii.Cx.Common.Events;

namespace Tobii.Cx.Service
{
    /// <summary>
    /// Backs up PowerBoard settings to Registry
    /// </summary>
    public class PowerBoardSettingsBackup
    {
        /// <summary>
        /// ValueName in registry for Serial number
        /// </summary>
        private const string SerialNumberValueName = "SerialNumber";

        /// <summary>
        /// ValueName in registry for Audio channel
        /// </summary>
        private const string AudioChannelValueName = "AudioChannel";

        /// <summary>
        /// ValueName in registry for Headphone output
        /// </summary>
        private const string HeadphoneOutputValueName = "HeadphoneOutput";

        /// <summary>
        /// ValueName in registry for LCD backlight
        /// </summary>
        private const string LcdBacklightValueName = "LcdBacklight";

        /// <summary>
        /// ValueNamePrefix in registry for LCD backlight levels
        /// </summary>
        private const string LcdBacklightLevelParametersValueName = "LcdBacklightLevelParameters_";

        /// <summary>
        /// ValueName in registry for Tira
        /// </summary>
        private const string TiraValueName = "Tira";

        /// <summary>
        /// ValueName in registry for WLan
        /// </summary>
        private const string WlanValueName = "Wlan";

        /// <summary>
        /// ValueName in registry for Bluetooth
        /// </summary>
        private const string BluetoothValueName = "Bluetooth";

        /// <summary>
        /// ValueName in registry for Thermal management mode
        /// </summary>
        private const string ThermalManagementModeValueName = "ThermalManagementMode";

        /// <summary>
        /// ValueName in registry for Power switch route
        /// </summary>
        private const string PowerSwitchRouteValueName = "PowerSwitchRoute";

        /// <summary>
        /// ValueName in registry for Audio Inverted
        /// </summary>
        private const string AudioInvertedValueName = "AudioInverted";

        /// <summary>
        /// ValueName which controls if the backup should request fresh values from PowerBoad backend
        /// </summary>
        private const string RequestRefreshValuesValueName = "RequestRefreshValues";
        
        /// <summary>
        /// Regex which serial number should adhere to
        /// </summary>
        private const string SerialNumberRegEx = "^((MTC[0-9]{2})|(TC[0-9]{2}R))-[0-9]{12}$";

        /// <summary>
        /// Default backup root registry key
        /// </summary>
        private const string DefaultRegistryKey = @"SOFTWARE\Tobii\C-Series\PowerBoardSettings\";

        private readonly string _backupRegistryKey;
        private readonly PowerBoard.PowerBoard _powerBoardProxy;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="powerBoard">A <see cref="PowerBoard"/> to base this backup on</param>
        public PowerBoardSettingsBackup(PowerBoard.PowerBoard powerBoard) : this()
        {
            _powerBoardProxy = powerBoard;
            // Reading the board and subscribing happen during construction, using the default
            // registry key set by the chained constructor.
            RefreshBackupSettings();
        }

        /// <summary>
        /// Constructor.
        /// Sets up a default <see cref="PowerBoardSettingsBackup"/> that will
        /// use the path <see cref="DefaultRegistryKey"/> in <see cref="Registry.LocalMachine"/>
        /// </summary>
        public PowerBoardSettingsBackup() : this(DefaultRegistryKey)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="backupRegistryKey">The registry path to use for the _backupRegistryKey</param>
        public PowerBoardSettingsBackup(string backupRegistryKey)
        {
            // A backup built only from a key has no board, so RestoreSettings and serial restore
            // cannot reach any board.
            _backupRegistryKey = backupRegistryKey;
        }

        /// <summary>
        /// Whether or not new values should be requested from PowerBoard backend
        /// Default true
        /// </summary>
        public bool RequestRefreshValues
        {
            get
            {
                bool returnValue = true;

                if (SavedSettingExists(RequestRefreshValuesValueName))
                {
                    // A missing value keeps the default true. A stored value that does not parse
                    // sets returnValue to false, because TryParse always assigns its out argument.
                    bool.TryParse(ReadFromRegistry(RequestRefreshValuesValueName), out returnValue);
                }

                return returnValue;
            }
            set
            {
                WriteToRegistry(RequestRefreshValuesValueName, value.ToString());
            }
        }

        /// <summary>
        /// Serial number to back up
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return ReadFromRegistry(SerialNumberValueName);
            }

            set
            {
                WriteToRegistry(SerialNumberValueName, value);
            }
        }

        /// <summary>
        /// Audio channel to back up
        /// </summary>
        public AudioChannel AudioChannel
        {
            get
            {
                int intValue;
                // A missing or unparsable value yields the enum value cast from 0. RestoreSettings
                // checks SavedSettingExists first, so such defaults are never pushed to the board.
                int.TryParse(ReadFromRegistry(AudioChannelValueName), out intValue);
                return (AudioChannel)intValue;
            }

            set
            {
                WriteToRegistry(AudioChannelValueName, ((int)value).ToString());
            }
        }

        /// <summary>
        /// Enable/disable headphone output to back up
        /// </summary>
        public bool HeadphoneOutput
        {
            get
            {
                bool boolValue;
                // A missing or unparsable value reads as false.
                bool.TryParse(ReadFromRegistry(HeadphoneOutputValueName), out boolValue);
                return boolValue;
            }

            set
            {
                WriteToRegistry(HeadphoneOutputValueName, value.ToString());
            }
        }

        /// <summary>
        /// LCD backlight value to back up
        /// </summary>
        public LcdBacklightLevel LcdBacklight
        {
            get
            {
                int intValue;
                int.TryParse(ReadFromRegistry(LcdBacklightValueName), out intValue);
                return (LcdBacklightLevel)intValue;
            }

            set
            {
                WriteToRegistry(LcdBacklightValueName, ((int)value).ToString());
            }
        }

        /// <summary>
        /// Enable/diable Tira to back up
        /// </summary>
        public bool Tira
        {
            get
            {
                bool boolValue;
                bool.TryParse(ReadFromRegistry(TiraValueName), out boolValue);
                return boolValue;
            }

            set
            {
                WriteToRegistry(TiraValueName, value.ToString());
            }
        }

        /// <summary>
        /// Enable/diable WLAN to back up
        /// </summary>
        public bool Wlan
        {
            get
            {
                bool boolValue;
                bool.TryParse(ReadFromRegistry(WlanValueName), out boolValue);
                return boolValue;
            }

            set
            {
                WriteToRegistry(WlanValueName, value.ToString());
            }
        }

        /// <summary>
        /// Enable/diable Bluetooth to back up
        /// </summary>
        public bool Bluetooth
        {
            get
            {
                bool boolValue;
                bool.TryParse(ReadFromRegistry(BluetoothValueName), out boolValue);
                return boolValue;
            }

            set
            {
                WriteToRegistry(BluetoothValueName, value.ToString());
            }
        }

        /// <summary>
        /// Thermal management mode to back up
        /// </summary>
        public ThermalManagementMode ThermalManagementMode
        {
            get
            {
                int intValue;
                int.TryParse(ReadFromRegistry(ThermalManagementModeValueName), out intValue);
                return (ThermalManagementMode)intValue;
            }

            set
            {
                WriteToRegistry(ThermalManagementModeValueName, ((int)value).ToString());
            }
        }

        /// <summary>
        /// Writes the parameters for an <see cref="LcdBacklightLevelParameters"/>
        /// to the backup registry
        /// </summary>
        /// <param name="parameters">The parameters to write</param>
        public void WriteLcdBacklightLevelParameters(LcdBacklightLevelParameters parameters)
        {
            // Stored as one string "A,B,M" under the prefix plus the level's integer value. For
            // example, A = 80, B = 58, M = 5 is written as "80,58,5".
            WriteToRegistry(LcdBacklightLevelParametersValueName + (int)parameters.Level,
                parameters.A + "," + parameters.B + "," + parameters.M);
        }

        /// <summary>
        /// Reads the parameters for an <see cref="LcdBacklightLevelParameters"/>
        /// </summary>
        /// <param name="level">The level to read the parameters for</param>
        /// <returns>The parameters</returns>
        public LcdBacklightLevelParameters ReadLcdBacklightLevelParameters(LcdBacklightLevel level)
        {
            string values = ReadFromRegistry(LcdBacklightLevelParametersValueName + (int)level);

            return GetParametersStruct(level, values);
        }

        /// <summary>
        /// Gets a properly formatted struct 
        /// </summary>
        /// <param name="level">LCD Backlight level</param>
        /// <param name="values">Strings string of values to be converted into parameters</param>
        /// <returns></returns>
        private static LcdBacklightLevelParameters GetParametersStruct(LcdBacklightLevel level, string values)
        {
            if (!string.IsNullOrEmpty(values))
            {
                string[] strValues = values.Split(',');
                byte varA, varB;
                int varM;

                if (strValues.Length == 3 &&
                    byte.TryParse(strValues[0], out varA) &&
                    byte.TryParse(strValues[1], out varB) &&
                    int.TryParse(strValues[2], out varM))
                {
                    return new LcdBacklightLevelParameters { Level = level, A = varA, B = varB, M = varM };
                }
            }
            // This sentinel covers an absent or malformed entry: anything other than three fields,
            // A or B outside 0 to 255, or M not an int. RestoreSettings skips it, so a stored
            // "0,0,-1" is never restored either.
            return new LcdBacklightLevelParameters { Level = level, A = 0, B = 0, M = -1 };
        }

        /// <summary>
        /// Power switch route to back up
        /// </summary>
        public PowerSwitchRouting PowerSwitchRoute
        {
            get
            {
                int intValue;
                int.TryParse(ReadFromRegistry(PowerSwitchRouteValueName), out intValue);
                return (PowerSwitchRouting)intValue;
            }

            set
            {
                WriteToRegistry(PowerSwitchRouteValueName, ((int)value).ToString());
            }
        }

        /// <summary>
        /// Audio Inverted to back up
        /// </summary>
        public bool AudioInverted
        {
            get
            {
                bool boolValue;
                bool.TryParse(ReadFromRegistry(AudioInvertedValueName), out boolValue);
                return boolValue;
            }

            set
            {
                WriteToRegistry(AudioInvertedValueName, value.ToString());
            }
        }

        /// <summary>
        /// Writes a value to the backup registry
        /// </summary>
        /// <param name="valueName">ValueName to write</param>
        /// <param name="value">Value to write</param>
        public void WriteToRegistry(string valueName, string value)
        {
            // CreateSubKey creates the whole path when missing and opens it writable, so this
            // needs write access to HKEY_LOCAL_MACHINE. Values are stored as registry strings.
            using (RegistryKey preferencesKey = Registry.LocalMachine.CreateSubKey(_backupRegistryKey))
            {
                if (preferencesKey != null)
                {
                    preferencesKey.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Reads a value from the backup registry
        /// </summary>
        /// <param name="valueName">ValueName to read</param>
        /// <returns>Value found</returns>
        public string ReadFromRegistry(string valueName)
        {
            // Never returns null. A missing key or value gives an empty string, which every typed
            // getter parses as its default.
            string returnValue = string.Empty;

            using (RegistryKey preferencesKey = Registry.LocalMachine.OpenSubKey(_backupRegistryKey))
            {
                if (preferencesKey != null && preferencesKey.GetValue(valueName) != null)
                {
                    returnValue = preferencesKey.GetValue(valueName).ToString();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Tests if a given value could be found in the registry
        /// </summary>
        /// <param name="valueName"></param>
        /// <returns>true if the value exists in the backup registry otherwise fals</returns>
        private bool SavedSettingExists(string valueName)
        {
            bool returnValue;

            using (RegistryKey preferencesKey = Registry.LocalMachine.OpenSubKey(_backupRegistryKey))
            {
                // Unlike ReadFromRegistry, this tells an absent value apart from one that is
                // stored but empty or invalid.
                returnValue = preferencesKey != null && preferencesKey.GetValue(valueName) != null;
            }

            return returnValue;
        }

        /// <summary>
        /// Restores the backed up serial number
        /// </summary>
        /// <param name="serialNumber">The Serial number that was backed up</param>
        /// <returns>True if the serial number was restored from the backup</returns>
        public bool RestoreSerialNumber(out string serialNumber)
        {
            serialNumber = string.Empty;
            string serialNumberBackup = SerialNumber;

            Log.Info("Trying to restore serial number " + serialNumberBackup + ".");
            // An absent backup reads as an empty string and fails the format check, so nothing is
            // sent to the board.
            if (VerifySerialNumber(serialNumberBackup))
            {
                SetSerialNumber(serialNumberBackup);
                serialNumber = serialNumberBackup;
                // True only means the backup passed the format check. SetSerialNumber logs a
                // missing board or a board exception instead of reporting it.
                return true;
            }

            return false;
        }

        private void SetSerialNumber(string serialNumber)
        {
            if (_powerBoardProxy == null)
            {
                Log.Error("SetSerialNumber: No PowerboardProxy (null)");
                return;
            }

            try
            {
                _powerBoardProxy.SetSerialNumber(serialNumber);
            }
            catch (Exception e)
            {
                Log.Error("SetSerialNumber: Exception in PowerboardProxy", e);
            }
        }

        /// <summary>
        /// Restore all settings to the current powerboard
        /// </summary>
        public void RestoreSettings()
        {
            // Without a board this is a no-op. Each setting is pushed only if it was ever backed
            // up, so absent values never reach the board as defaults.
            if (_powerBoardProxy != null)
            {
                if (SavedSettingExists(AudioChannelValueName))
                {
                    _powerBoardProxy.SetAudioChannel(AudioChannel);
                }

                if (SavedSettingExists(HeadphoneOutputValueName))
                {
                    _powerBoardProxy.SetHeadPhoneOutputEnabled(HeadphoneOutput);
                }

                if (SavedSettingExists(LcdBacklightValueName))
                {
                    _powerBoardProxy.SetLcdBacklight(LcdBacklight);
                }

                if (SavedSettingExists(TiraValueName))
                {
                    _powerBoardProxy.SetTiraEnabled(Tira, false);
                }

                if (SavedSettingExists(WlanValueName))
                {
                    _powerBoardProxy.SetWLanRfEnabled(Wlan, false);
                }

                if (SavedSettingExists(BluetoothValueName))
                {
                    _powerBoardProxy.SetBlueToothEnabled(Bluetooth, false);
                }

                if (SavedSettingExists(ThermalManagementModeValueName))
                {
                    _powerBoardProxy.SetThermalManagementMode(ThermalManagementMode);
                }

                if (SavedSettingExists(PowerSwitchRouteValueName))
                {
                    _powerBoardProxy.SetPowerSwitchRoute(PowerSwitchRoute);
                }

                if (SavedSettingExists(AudioInvertedValueName))
                {
                    _powerBoardProxy.SetAudioInverted(AudioInverted);
                }

                // Parameters are kept per level, so each level is checked on its own. Missing
                // entries and the sentinel from GetParametersStruct are skipped.
                foreach (LcdBacklightLevel lcdBacklightLevel in Enum.GetValues(typeof(LcdBacklightLevel)))
                {
                    if (SavedSettingExists(LcdBacklightLevelParametersValueName + (int)lcdBacklightLevel))
                    {
                        LcdBacklightLevelParameters parameters = ReadLcdBacklightLevelParameters(lcdBacklightLevel);
                        if (parameters.A != 0 || parameters.B != 0 || parameters.M != -1)
                        {
                            _powerBoardProxy.SetLcdBacklightLevelParameters(parameters);
                        }
                    }
                }
                // Settings are committed once, after all values are set. An exception from any
                // setter above propagates and skips this call.
                _powerBoardProxy.StoreSettings();
            }
        }

        private void RefreshBackupSettings()
        {
            // Does nothing without a board, and nothing once RequestRefreshValues is stored as
            // false.
            if (_powerBoardProxy != null && RequestRefreshValues)
            {
                _powerBoardProxy.Subscribe<AudioChannelEventArgs>(PowerBoardEvent.AudioChannels, (o, a) =>
                {
                    AudioChannel = a.Channel;
                });

                _powerBoardProxy.Subscribe<EnabledEventArgs>(PowerBoardEvent.HeadphoneOutput, (o, a) =>
                {
                    HeadphoneOutput = a.Enabled;
                });

                _powerBoardProxy.Subscribe<LcdBacklightLevelEventArgs>(PowerBoardEvent.LcdBacklightLevel, (o, a) =>
                {
                    LcdBacklight = a.Level;
                });                

                _powerBoardProxy.Subscribe<EnabledEventArgs>(PowerBoardEvent.TiraPower, (o, a) =>
                {
                    Tira = a.Enabled;
                });

                _powerBoardProxy.Subscribe<EnabledEventArgs>(PowerBoardEvent.WlanModulePower, (o, a) =>
                {
                    Wlan = a.Enabled;
                });

                _powerBoardProxy.Subscribe<EnabledEventArgs>(PowerBoardEvent.BluetoothPower, (o, a) =>
                {
                    Bluetooth = a.Enabled;
                });

                _powerBoardProxy.Subscribe<ThermalManagementModeEventArgs>(PowerBoardEvent.ThermalManagementLevel, (o, a) =>
                {
                    ThermalManagementMode = a.Mode;
                });

                _powerBoardProxy.Subscribe<PowerSwitchRoutingEventArgs>(PowerBoardEvent.PowerSwitchRouting, (o, a) =>
                {
                    PowerSwitchRoute = a.Routing;
                });

                _powerBoardProxy.Subscribe<EnabledEventArgs>(PowerBoardEvent.AudioInversed, (o, a) =>
                {
                    AudioInverted = a.Enabled;
                });

                // The handlers are subscribed before this request so that the replies it triggers
                // get written to the registry. They stay attached, so later change events from the
                // board also overwrite the backup.
                _powerBoardProxy.RefreshSettings(true, new List<PowerBoardSetting>
                {
                    PowerBoardSetting.AudioChannels,
                    PowerBoardSetting.HeadPhoneOutputEnabled,
                    PowerBoardSetting.LcdBacklightLevel ,
                    PowerBoardSetting.TiraEnabled,
                    PowerBoardSetting.WLanRfEnabled ,
                    PowerBoardSetting.BlueToothEnabled,
                    PowerBoardSetting.ThermalManagementControlState,
                    PowerBoardSetting.PowerSwitchRouting,
                    PowerBoardSetting.AudioInverted
                });

                // On a C15 the default backlight parameters are written only to the backup here,
                // not to the board. RestoreSettings pushes them later.
                if (IsC15)
                {
                    SetC15DefaultBacklightSetting();
                }

                // Clearing the flag makes the board query, and the C15 default write above, happen
                // only once per registry key. Later instances with a board skip this whole block.
                RequestRefreshValues = false;
            }
        }

        /// <summary>
        /// Verifies the serial number format
        /// </summary>
        /// <param name="serialNumber">Serial number to verify</param>
        /// <returns>True if the input was on the format accepted otherwise false</returns>
        public bool VerifySerialNumber(string serialNumber)
        {
            if (serialNumber != null)
            {
                // Surrounding whitespace only triggers a warning. The match runs on the trimmed
                // string, so " MTC01-123456789012 " passes.
                if (serialNumber.Length > serialNumber.Trim().Length)
                {
                    Log.Warn("Serial number '" + serialNumber + "' contains leading or trailing whitespace characters");
                }

                // Accepts "MTC" plus two digits, or "TC" plus two digits and "R", then a dash and
                // exactly twelve digits, e.g. "TC12R-123456789012". An empty string fails.
                var regex = new Regex(SerialNumberRegEx);
                return regex.IsMatch(serialNumber.Trim());
            }

            return false;
        }


        private void SetC15DefaultBacklightSetting()
        {
            foreach (var parameters in DefaultC15BacklightValues)
            {
                WriteLcdBacklightLevelParameters(parameters);
            }
        }

        private static IEnumerable<LcdBacklightLevelParameters> DefaultC15BacklightValues
        {
            get
            {
                // A new list is built on every read. From Level0 to Level8, A rises by 10 (80 to
                // 160) and B rises by 5 (58 to 98), while M stays 5. VBacklight uses A = 0, B =
                // 255.
                return new List<LcdBacklightLevelParameters>
                {
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level0, A = 80, B = 58, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level1, A = 90, B = 63, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level2, A = 100, B = 68, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level3, A = 110, B = 73, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level4, A = 120, B = 78, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level5, A = 130, B = 83, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level6, A = 140, B = 88, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level7, A = 150, B = 93, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.Level8, A = 160, B = 98, M = 5},
                    new LcdBacklightLevelParameters { Level = LcdBacklightLevel.VBacklight, A = 0, B = 255, M = 5}
                };

            }
        }

        private static bool IsC15
        {
            get
            {
                string productModel = string.Empty;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation"))
                {
                    if (key != null && key.GetValue("ProductModel") != null)
                    {
                        productModel = key.GetValue("ProductModel").ToString();
                    }
                }
                
                // This is an exact, case-sensitive match. A missing OEMInformation key or
                // ProductModel value counts as not a C15.
                return productModel == "C15";
            }
        }
    }
}
