/*
 * Builds lookup tables once, in the static constructor, for talking to the power board. Each
 * setting or action maps to the three-letter command string sent to the board, and each command
 * maps to the completion event tag and EventArgs type used to decode the reply. Setting and action
 * registrations both go through one private overload that fills the command-to-event and
 * event-to-type maps. Outgoing requests are therefore found by setting or action, and replies are
 * decoded by command string. Registering a key again overwrites the earlier entry instead of
 * failing, so the last registration wins.
 */
using System;
using System.Collections.Generic;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;

namespace Tobii.Cx.Service.PowerBoard
{
    /// <summary>
    /// Help class that simplify the development.
    /// <para>
    /// It is dirty, but effective. Don't abuse it too much.
    /// </para>
    /// </summary>
    internal static class PowerBoardHelper
    {
        /// <summary>
        /// Maps each setting to its command string. Several settings may share one command: both
        /// LED settings map to "RGB".
        /// </summary>
        static readonly Dictionary<PowerBoardSetting, string> _settings = new Dictionary<PowerBoardSetting, string>();
        static readonly Dictionary<PowerBoardAction, string> _actions = new Dictionary<PowerBoardAction, string>();
        /// <summary>
        /// Holds extra integer arguments per setting. A registration without arguments still stores
        /// an empty array here, because params passes a zero-length array, not null.
        /// </summary>
        static readonly Dictionary<PowerBoardSetting, int[]> _arguments = new Dictionary<PowerBoardSetting, int[]>();

        /// <summary>
        /// Used to decode replies, from command string to completion event. Since it is keyed by
        /// command, the last registration of a shared command decides its event.
        /// </summary>
        static readonly Dictionary<string, PowerBoardEvent> _eventMap = new Dictionary<string, PowerBoardEvent>();
        /// <summary>
        /// Maps an event tag to the EventArgs type that decodes it. Many events share one type, for
        /// example EnabledEventArgs for Bluetooth, Gps, Tir and others.
        /// </summary>
        static readonly Dictionary<PowerBoardEvent, Type> _typeMap = new Dictionary<PowerBoardEvent, Type>();

        /// <summary>
        /// Runs once before the class is first used. The order of the calls matters only where keys
        /// repeat, because each later call overwrites the earlier value.
        /// </summary>
        static PowerBoardHelper()
        {
            // Settings
            
            // RGB
            CreateMapping(PowerBoardSetting.LedRed, "RGB", PowerBoardEvent.RgbLed, typeof(RgbLedEventArgs), 1);
            CreateMapping(PowerBoardSetting.LedGreen, "RGB", PowerBoardEvent.RgbLed, typeof(RgbLedEventArgs), 2);
            
            // Backlight
            CreateMapping(PowerBoardSetting.BacklightLevel, "LCB", PowerBoardEvent.BacklightLevel, typeof(LcdBacklightLevelEventArgs));
            CreateMapping(PowerBoardSetting.BacklightParameters, "LCC", PowerBoardEvent.BacklightLevelParameters, typeof(LcdBacklightLevelParametersEventArgs));
            CreateMapping(PowerBoardSetting.BacklightMode, "LCP", PowerBoardEvent.BacklightMode, typeof(LcdModeEventArgs));

            // Mute
            CreateMapping(PowerBoardSetting.AudioChannel, "ACH", PowerBoardEvent.AudioChannel, typeof(AudioChannelEventArgs));

            // Enabled/Disabled
            CreateMapping(PowerBoardSetting.Bluetooth, "BLT", PowerBoardEvent.Bluetooth, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.Gps, "GPS", PowerBoardEvent.Gps, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.Tir, "TIR", PowerBoardEvent.Tir, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.Joystick, "JOY", PowerBoardEvent.Joystick, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.WLanRf, "WRD", PowerBoardEvent.WLanRf, typeof(WLanRfEnabledEventArgs));
            CreateMapping(PowerBoardSetting.PowerSwitch, "PSW", PowerBoardEvent.PowerSwitch, typeof(PowerSwitchRoutingEventArgs));
			CreateMapping(PowerBoardSetting.HibernateShutdown, "HSP", PowerBoardEvent.HibernateShutdown, typeof(EnabledEventArgs));

            // Backlight
            CreateMapping(PowerBoardSetting.BacklightSuspendAllowed, "LCA", PowerBoardEvent.BacklightSuspendAllowed, typeof(LcdSuspendAllowedEventArgs));

            // Fan
            CreateMapping(PowerBoardSetting.FanMode, "FAN", PowerBoardEvent.FanMode, typeof(FanModeEventArgs));

            // Power
            CreateMapping(PowerBoardSetting.Hibernate, "BBE", PowerBoardEvent.Hibernate, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.PowerManagement, "TOS", PowerBoardEvent.PowerManagement, typeof(EnabledEventArgs));

            // Other Events
            CreateMapping(PowerBoardSetting.Temperature, "TMP", PowerBoardEvent.Temperature, typeof(TemperatureEventArgs));
            CreateMapping(PowerBoardSetting._12VoltLevel, "V12", PowerBoardEvent._12VoltLevel, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting._50VoltLevel, "V50", PowerBoardEvent._50VoltLevel, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting.UnitType, "TYP", PowerBoardEvent.UnitType, typeof(UnitTypeEventArgs));
            CreateMapping(PowerBoardSetting.FirmwareVersion, "VER", PowerBoardEvent.FirmwareVersion, typeof(TextEventArgs));
            CreateMapping(PowerBoardSetting.SerialNumber, "SER", PowerBoardEvent.SerialNumber, typeof(TextEventArgs));
            CreateMapping(PowerBoardSetting.InterfaceBoardUptime, "IBU", PowerBoardEvent.InterfaceBoardUptime, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting.PowerBoardUptime, "PBU", PowerBoardEvent.PowerBoardUptime, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting.FanSpeed, "FAS", PowerBoardEvent.FanSpeed, typeof(FanSpeedEventArgs));
            CreateMapping(PowerBoardSetting.LightSensor, "LIS", PowerBoardEvent.LightSensor, typeof(LightSensorEventArgs));
            CreateMapping(PowerBoardSetting.ReportPower, "REP", PowerBoardEvent.ReportPower, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting.VBufUptime, "VBU", PowerBoardEvent.VBufUptime, typeof(LevelEventArgs));
            CreateMapping(PowerBoardSetting.PowerBoard, "PWB", PowerBoardEvent.PowerBoard, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.ExternalPower, "EXT", PowerBoardEvent.ExternalPower, typeof(ExternalPowerEventArgs));
            CreateMapping(PowerBoardSetting.FanControlTemperatureCurrent, "FTM", PowerBoardEvent.FanControlTemperatureCurrent, typeof(FanControlTemperatureEventArgs));
            CreateMapping(PowerBoardSetting.ThermalManagementMode, "TMM", PowerBoardEvent.ThermalManagementMode, typeof(ThermalManagementModeEventArgs));
			CreateMapping(PowerBoardSetting.MountedModeAllow, "MMA", PowerBoardEvent.MountedModeAllow, typeof(IntEventArgs));
			CreateMapping(PowerBoardSetting.SpeakerOperationAllow, "SOA", PowerBoardEvent.SpeakerOperationAllow, typeof(IntEventArgs));
            CreateMapping(PowerBoardSetting.ShutdownTemperatureLimits, "STL", PowerBoardEvent.ShutdownTemperatureLimits, typeof(ShutdownTemperatureLimitsEventArgs));
            CreateMapping(PowerBoardSetting.FanSlope, "FSL", PowerBoardEvent.FanSlope, typeof(FanSlopeEventArgs));
            CreateMapping(PowerBoardSetting.StandAsCover, "SAC", PowerBoardEvent.StandAsCover, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.PowerTableCurrent, "PTC", PowerBoardEvent.PowerTableCurrent, typeof(IntEventArgs));
            CreateMapping(PowerBoardSetting.SetSupportName, "SSN", PowerBoardEvent.SetSupportName, typeof(TextEventArgs));
            CreateMapping(PowerBoardSetting.HeadPhoneOutputEnabled, "HPO", PowerBoardEvent.HeadphoneOutput, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.AudioInverted, "AIN", PowerBoardEvent.AudioInversed, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.TouchEnabled, "TCH", PowerBoardEvent.TouchEnabled, typeof(EnabledEventArgs));
            CreateMapping(PowerBoardSetting.ButtonBacklightOnLithium, "BBL", PowerBoardEvent.ButtonBacklightOnLithium, typeof(EnabledEventArgs));

            // Actions
            CreateMapping(PowerBoardAction.StoreSettings, "STO", PowerBoardEvent.StoreSettings, typeof(EmptyEventArgs));
            CreateMapping(PowerBoardAction.RecallSettings, "REC", PowerBoardEvent.RecallSettings, typeof(EmptyEventArgs));
            CreateMapping(PowerBoardAction.ReadEEProm, "EER", PowerBoardEvent.ReadEEProm, typeof(EEPromEventArgs));
            CreateMapping(PowerBoardAction.WriteEEProm, "EEW", PowerBoardEvent.WriteEEProm, typeof(EEPromEventArgs));
            CreateMapping(PowerBoardAction.GsmIgnite, "GSM", PowerBoardEvent.GsmIgnite, typeof(EmptyEventArgs));
            CreateMapping(PowerBoardAction.GsmKill, "GSK", PowerBoardEvent.GsmKill, typeof(EmptyEventArgs));
            CreateMapping(PowerBoardAction.ReadAndClearPowerMeter, "RCP", PowerBoardEvent.ReadAndClearPowerMeter, typeof(LevelEventArgs));
            CreateMapping(PowerBoardAction.PushReset, "RES", PowerBoardEvent.PushReset, typeof(EmptyEventArgs));
            CreateMapping(PowerBoardAction.FirmwareUpgrade, "FWU", PowerBoardEvent.FirmwareUpgrade, typeof(IntEventArgs));
        }
        
        #region Internal Methods

        /// <summary>
        /// Registers a setting in three steps. It upserts the command, stores args whenever they
        /// are non-null (including the empty array given when none are passed), and then records
        /// the reply event and type through the shared private overload.
        /// </summary>
        internal static void CreateMapping(PowerBoardSetting setting, string command, PowerBoardEvent completionEvent, Type type, params int[] args)
        {
            if (_settings.ContainsKey(setting))
            {
                _settings[setting] = command;
            }
            else
            {
                _settings.Add(setting, command);
            }
            
            // Only an explicit null for args skips this, and any earlier argument entry for the
            // setting then stays in place.
            if (args != null)
            {
                if (_arguments.ContainsKey(setting))
                {
                    _arguments[setting] = args;
                }
                else
                {
                    _arguments.Add(setting, args);
                }
            }

            CreateMapping(command, completionEvent, type);
        }

        /// <summary>
        /// Uses the same upsert pattern as the setting overload, without arguments. Because replies
        /// share one command-keyed map, an action and a setting using the same command would
        /// overwrite each other's event.
        /// </summary>
        internal static void CreateMapping(PowerBoardAction action, string command, PowerBoardEvent completionEvent, Type type)
        {
            if (!_actions.ContainsKey(action))
            {
                _actions.Add(action, command);
            }
            else
            {
                _actions[action] = command;
            }

            CreateMapping(command, completionEvent, type);
        }
        
        /// <summary>
        /// Throws ArgumentException rather than returning null, so callers must handle settings
        /// that were never registered.
        /// </summary>
        internal static string GetCommandForSetting(PowerBoardSetting setting)
        {
            if (_settings.ContainsKey(setting))
                return _settings[setting];
            
            throw new ArgumentException("Setting not in map");
        }

        /// <summary>
        /// Never returns null. An unregistered setting yields a new zero-length array, and a
        /// registered one returns the stored array instance itself, for example {1} for LedRed.
        /// </summary>
        internal static int[] GetArgumentsForSetting(PowerBoardSetting setting)
        {
            int[] result = new int[0];
            if (_arguments.ContainsKey(setting))
                result = _arguments[setting];
            
            return result;
        }
        
        internal static string GetCommandForAction(PowerBoardAction action)
        {
            if (_actions.ContainsKey(action))
                return _actions[action];
            
            throw new ArgumentException("Action not in map");
        }

        /// <summary>
        /// Falls back to PowerBoardEvent.Unknown for an unrecognised command instead of throwing,
        /// unlike the setting and action lookups.
        /// </summary>
        internal static PowerBoardEvent GetEventTagForCommand(string command)
        {
            PowerBoardEvent result = PowerBoardEvent.Unknown;
            if (_eventMap.ContainsKey(command))
                result = _eventMap[command];

            return result;
        }

        /// <summary>
        /// Looks up in two steps: command to event tag, then tag to type. An unknown command
        /// becomes Unknown, which throws here unless a type has been registered for Unknown. A
        /// known command whose event has no type also throws.
        /// </summary>
        internal static Type GetEventTypeForCommand(string command)
        {
            PowerBoardEvent eventTag = PowerBoardEvent.Unknown;
            if (_eventMap.ContainsKey(command))
                eventTag = _eventMap[command];

            if (_typeMap.ContainsKey(eventTag))
                return _typeMap[eventTag];

            throw new ArgumentException("Command or type not in map");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called by both internal overloads to upsert command-to-event and event-to-type. Because
        /// _typeMap is keyed by event, registering the same event with another type replaces the
        /// type for every command mapped to that event.
        /// </summary>
        private static void CreateMapping(string command, PowerBoardEvent completionEvent, Type type)
        {
            if (!_eventMap.ContainsKey(command))
            {
                _eventMap.Add(command, completionEvent);
            }
            else
            {
                _eventMap[command] = completionEvent;
            }

            if (!_typeMap.ContainsKey(completionEvent))
            {
                _typeMap.Add(completionEvent, type);
            }
            else
            {
                _typeMap[completionEvent] = type;
            }
        }

        #endregion
    }
}
