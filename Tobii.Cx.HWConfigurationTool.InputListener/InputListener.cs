using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.InputListener.Win32;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils;

namespace Tobii.Cx.HWConfigurationTool.InputListener
{
    /// <summary>
    /// Runs the commands of one settings file (buttons or switches) when the hardware reports a
    /// press. The hardware is a joystick to Windows: the device named by InputDeviceName, else the
    /// first connected one of AlternateInputDeviceNames, is polled through the joystick API, and
    /// joystick button n runs the n-th command of the settings (AllCommands). The settings file is
    /// watched and read again when it changes.
    /// </summary>
    internal abstract class InputListener
    {
        #region Fields

        private static readonly TimeSpan ServiceWaitTimeout = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan ServiceWaitInterval = TimeSpan.FromSeconds(1);

        private const int PollingIntervalMs = 50;
        private const int DeviceSearchIntervalMs = 3000;

        /// <summary>
        /// A save swaps a temporary file in, raising several events; the file is read once they
        /// have settled.
        /// </summary>
        private const int SettingsReloadDelayMs = 500;

        /// <summary>
        /// Where Windows keeps the OEM (display) name of each joystick; a driver's product name
        /// (szPname) is often a generic one.
        /// </summary>
        private const string JoystickSettingsSubKey = @"System\CurrentControlSet\Control\MediaResources\Joystick\";
        private const string JoystickOemSubKey = @"System\CurrentControlSet\Control\MediaProperties\PrivateProperties\Joystick\OEM\";

        private const int NoDevice = -1;

        private readonly object _pollLock = new object();
        private volatile ButtonCommands.Settings _settings;
        private volatile bool _deviceSearchRequested;
        private FileSystemWatcher _settingsWatcher;
        private Timer _settingsReloadTimer;
        private Timer _pollingTimer;
        private int _joystickId = NoDevice;
        private int _buttons;
        private DateTime _nextDeviceSearch = DateTime.MinValue;

        #endregion

        #region Abstract

        /// <summary>
        /// The settings file's name in Settings.SettingsFilenamePath.
        /// </summary>
        protected abstract string SettingsFilename { get; }

        protected abstract ButtonCommands.Settings LoadSettings();

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the settings, watches their file, connects to the service and starts polling.
        /// </summary>
        public void Init()
        {
            ReloadSettings(null);
            WatchSettingsFile();
            InitCxService();
            _pollingTimer = new Timer(Poll, null, 0, PollingIntervalMs);
        }

        /// <summary>
        /// Connects to the power-board API the hardware commands use. A failure is only logged:
        /// the other commands still run, and a resume from sleep tries again.
        /// </summary>
        public void InitCxService()
        {
            WaitForServiceRunning();
            ServiceConnectUtils.ConnectCxApi(new List<PowerBoardSetting>(), false, false);
        }

        /// <summary>
        /// The service may still be starting when the listener starts with the user's session:
        /// waits up to ServiceWaitTimeout for it to run, then returns either way, leaving what a
        /// missing service means to the connection attempts that follow.
        /// </summary>
        public static void WaitForServiceRunning()
        {
            var waited = TimeSpan.Zero;
            var status = CxApi.CxServiceStatus;
            while (status != ServiceControllerStatus.Running && waited < ServiceWaitTimeout)
            {
                Log.InfoFormat("Waiting for CxService, state is: {0}", status);
                Thread.Sleep(ServiceWaitInterval);
                waited += ServiceWaitInterval;
                status = CxApi.CxServiceStatus;
            }

            if (status != ServiceControllerStatus.Running)
            {
                Log.WarnFormat("CxService is not running after {0} s, state is: {1}", ServiceWaitTimeout.TotalSeconds, status);
            }
        }

        /// <summary>
        /// The commands of the buttons pressed between two readings: bit n of the button state is
        /// joystick button n + 1 and runs commands[n]. A button held down runs once; unbound
        /// (null) commands and buttons beyond the commands do nothing.
        /// </summary>
        internal static IEnumerable<Command> GetPressedCommands(Command[] commands, int previousButtons, int buttons)
        {
            var pressed = buttons & ~previousButtons;
            for (var i = 0; i < commands.Length && i < 32; i++)
            {
                if ((pressed & (1 << i)) != 0 && commands[i] != null)
                {
                    yield return commands[i];
                }
            }
        }

        #endregion

        #region Private methods

        private void WatchSettingsFile()
        {
            _settingsReloadTimer = new Timer(ReloadSettings);
            _settingsWatcher = new FileSystemWatcher(ButtonCommands.Settings.SettingsFilenamePath, SettingsFilename)
                                   {
                                       NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
                                   };
            _settingsWatcher.Changed += OnSettingsFileChanged;
            _settingsWatcher.Created += OnSettingsFileChanged;
            _settingsWatcher.Renamed += OnSettingsFileChanged;
            _settingsWatcher.EnableRaisingEvents = true;
        }

        private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            _settingsReloadTimer.Change(SettingsReloadDelayMs, Timeout.Infinite);
        }

        private void ReloadSettings(object state)
        {
            try
            {
                _settings = LoadSettings();
                // The device to poll may have changed with the settings.
                _deviceSearchRequested = true;
                Log.InfoFormat("Loaded input settings {0}, input device: {1}", SettingsFilename, _settings.InputDeviceName);
            }
            catch (Exception ex)
            {
                Log.Error("Could not load input settings " + SettingsFilename, ex);
            }
        }

        /// <summary>
        /// Runs on a pool thread every PollingIntervalMs; a poll still running (a command taking
        /// its time) makes the next one skip.
        /// </summary>
        private void Poll(object state)
        {
            if (!Monitor.TryEnter(_pollLock))
            {
                return;
            }

            try
            {
                if (_deviceSearchRequested)
                {
                    _deviceSearchRequested = false;
                    _joystickId = NoDevice;
                    _nextDeviceSearch = DateTime.MinValue;
                }

                if (_joystickId == NoDevice && !FindInputDevice())
                {
                    return;
                }

                int buttons;
                if (!ReadButtons(_joystickId, out buttons))
                {
                    Log.InfoFormat("Input device {0} of {1} was disconnected.", _joystickId, SettingsFilename);
                    _joystickId = NoDevice;
                    return;
                }

                var previousButtons = _buttons;
                _buttons = buttons;
                foreach (var command in GetPressedCommands(_settings.AllCommands, previousButtons, buttons))
                {
                    ExecuteCommand(command);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not read the input device of " + SettingsFilename, ex);
                _joystickId = NoDevice;
            }
            finally
            {
                Monitor.Exit(_pollLock);
            }
        }

        private static void ExecuteCommand(Command command)
        {
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to execute command: " + command.Description, ex);
            }
        }

        /// <summary>
        /// Looks for the device of the settings at most every DeviceSearchIntervalMs: the
        /// InputDeviceName first, then the AlternateInputDeviceNames in their order, each matched
        /// against the connected joysticks' product and OEM names. The buttons held when it is
        /// found are not presses.
        /// </summary>
        private bool FindInputDevice()
        {
            if (DateTime.UtcNow < _nextDeviceSearch)
            {
                return false;
            }
            _nextDeviceSearch = DateTime.UtcNow.AddMilliseconds(DeviceSearchIntervalMs);

            var settings = _settings;
            var names = new List<string>();
            if (!string.IsNullOrEmpty(settings.InputDeviceName))
            {
                names.Add(settings.InputDeviceName);
            }
            if (settings.AlternateInputDeviceNames != null)
            {
                names.AddRange(settings.AlternateInputDeviceNames.Where(name => !string.IsNullOrEmpty(name)));
            }

            var devices = GetConnectedDevices();
            foreach (var name in names)
            {
                foreach (var device in devices)
                {
                    if (device.Value.Contains(name.Trim(), StringComparer.OrdinalIgnoreCase))
                    {
                        int buttons;
                        if (ReadButtons(device.Key, out buttons))
                        {
                            Log.InfoFormat("Listening to input device {0} ({1}) for {2}.", device.Key, name, SettingsFilename);
                            _joystickId = device.Key;
                            _buttons = buttons;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The names of each joystick id the driver knows.
        /// </summary>
        private static Dictionary<int, List<string>> GetConnectedDevices()
        {
            var devices = new Dictionary<int, List<string>>();
            var numberOfDevices = WinMM.joyGetNumDevs();
            for (var id = 0; id < numberOfDevices; id++)
            {
                var caps = new WinMM.JOYCAPS();
                if (WinMM.joyGetDevCaps(new IntPtr(id), ref caps, Marshal.SizeOf(typeof(WinMM.JOYCAPS))) != WinMM.JOYERR_NOERROR)
                {
                    continue;
                }

                var names = new List<string>();
                if (!string.IsNullOrEmpty(caps.szPname))
                {
                    names.Add(caps.szPname.Trim());
                }
                var oemName = ReadOemName(id, caps.szRegKey);
                if (!string.IsNullOrEmpty(oemName))
                {
                    names.Add(oemName.Trim());
                }
                devices[id] = names;
            }
            return devices;
        }

        private static string ReadOemName(int joystickId, string regKey)
        {
            if (string.IsNullOrEmpty(regKey))
            {
                return null;
            }
            var oemKey = ReadRegistryValue(JoystickSettingsSubKey + regKey + @"\CurrentJoystickSettings", "Joystick" + (joystickId + 1) + "OEMName");
            return string.IsNullOrEmpty(oemKey) ? null : ReadRegistryValue(JoystickOemSubKey + oemKey, "OEMName");
        }

        /// <summary>
        /// The user's value, else the machine's; null when neither exists.
        /// </summary>
        private static string ReadRegistryValue(string subKey, string valueName)
        {
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                using (var reg = new RegistryHelper(hive, subKey))
                {
                    var value = reg.ReadKey(valueName);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// False when the joystick is not connected.
        /// </summary>
        private static bool ReadButtons(int joystickId, out int buttons)
        {
            var info = new WinMM.JOYINFOEX
                           {
                               dwSize = Marshal.SizeOf(typeof(WinMM.JOYINFOEX)),
                               dwFlags = WinMM.JOY_RETURNBUTTONS
                           };
            var result = WinMM.joyGetPosEx(joystickId, ref info);
            buttons = info.dwButtons;
            return result == WinMM.JOYERR_NOERROR;
        }

        #endregion
    }
}
