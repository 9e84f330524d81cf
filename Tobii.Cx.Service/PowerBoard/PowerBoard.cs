/*
 * Sends settings and actions to a power-management board over a serial port and turns its replies
 * into typed events. Each setter builds a PowerBoardCommand for a setting or action and runs it
 * through ExecuteCommand, which drops commands while a firmware upgrade is under way; many setters
 * also write the new value to a PowerBoardSettingsBackup. Replies come back through the port's
 * CommandCompleted event, are mapped by PowerBoardHelper to an event-args type and tag, and are
 * posted to the event pool that Subscribe fills. Radio state is held in memory, with GSM and
 * flight mode also copied into the settings object that SettingsInFile loads lazily and
 * StoreSettingsInFile writes back. Dispose and the finalizer share CleanUp, after which the
 * methods that call CheckDisposed throw.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Tobii.Cx.Common;
using Tobii.Cx.Service.PowerBoard.IO.Ports;
using Tobii.Cx.Common.Settings;
using System.Reflection;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Common.Events;

namespace Tobii.Cx.Service.PowerBoard
{
    public class PowerBoard : IDisposable
    {
        /// <summary>
        /// Set from successful board replies in OnWirelessRadioConnectionChanged, as are GpsEnabled
        /// and WLanEnabled; unlike GSM and flight mode, these are not copied into the settings
        /// object.
        /// </summary>
        public bool BluetoothEnabled { get; set; }

        public bool GpsEnabled { get; set; }

        public bool WLanEnabled { get; set; }

        /// <summary>
        /// Uses _settings directly, not SettingsInFile, so a value set before the settings are
        /// loaded or assigned stays in memory only and is not copied into WirelessState.
        /// </summary>
        public bool GsmEnabled
        {
            get
            {
                return _gsmEnabled;
            }
            set
            {
                _gsmEnabled = value;
                if (_settings != null)
                {
                    _settings.WirelessState.GsmState = _gsmEnabled;
                }
            }
        }

        /// <summary>
        /// The radio setters and GsmIgnite read this flag, so setting it to true makes later enable
        /// requests for Bluetooth, GPS, WLAN and GSM send nothing; disable requests still go
        /// through.
        /// </summary>
        public bool FlightModeEnabled
        {
            get
            {
                return _flightModeEnabled;
            }
            set
            {
                _flightModeEnabled = value;
                if (_settings != null)
                {
                    _settings.WirelessState.FlightModeState = _flightModeEnabled;
                }
            }
        }

        public PowerBoardSettings SettingsInFile
        {
            get
            {
                // Lazy load: if deserializing fails, the error is logged and null is returned, and
                // _settings stays null, so the next get tries again.
                if (_settings == null)
                {
                    try
                    {
                        _settings = PowerBoardSettings.Deserialize();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to deserialize settings.", ex);
                    }
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        public void StoreSettingsInFile()
        {
            // Does nothing when settings were never loaded or assigned; serialization errors are
            // logged and not thrown to the caller.
            if (_settings != null)
            {
                try
                {
                    _settings.Serialize();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to serialize settings.", ex);
                }
            }
        }

        /// <summary>
        /// Holds the subscriptions added by Subscribe; OnPortCommandCompleted posts every reply
        /// here.
        /// </summary>
        private readonly EventPool<PowerBoardEvent> _pool;
        private readonly IPowerBoardPort _port;
        private bool _disposed;
        private PowerBoardSettings _settings;
        /// <summary>
        /// While true, ExecuteCommand and ExecuteSetSerialCommand drop their commands, and only
        /// FirmwareUpgrade writes to the port.
        /// </summary>
        private bool _upgradingFirmware;
        /// <summary>
        /// Used only as a set through ContainsKey: these four settings are left out of
        /// RefreshAllSettings.
        /// </summary>
        private readonly Dictionary<PowerBoardSetting, PowerBoardSetting> _excluded = new Dictionary<PowerBoardSetting, PowerBoardSetting>()
        {
            {PowerBoardSetting.LcdBacklightA, PowerBoardSetting.LcdBacklightA},
            {PowerBoardSetting.LcdBacklightB, PowerBoardSetting.LcdBacklightB}, 
            {PowerBoardSetting.SuspendAllow, PowerBoardSetting.SuspendAllow}, 
            {PowerBoardSetting.ButtonBacklightOnLithium, PowerBoardSetting.ButtonBacklightOnLithium}
        };
        private bool _gsmEnabled;
        private bool _flightModeEnabled;

        /// <summary>
        /// Default wiring: the provider from configuration is wrapped by ComPortManager and
        /// PowerBoardPort, then handed to the internal constructor, which opens it.
        /// </summary>
        public PowerBoard()
            : this(
                new PowerBoardPort(
                    ComPortManager.CreatePort(
                        CreateSerialPortProvider())))
        { }

        /// <summary>
        /// The serial-port provider named by the setting SerialPortProvider, DefaultSerialPortProvider
        /// when there is none.
        /// </summary>
        private static ISerialPortProvider CreateSerialPortProvider()
        {
            // Type.GetType with throwOnError true throws when the configured name cannot be
            // resolved, and the cast throws if the type does not implement ISerialPortProvider, so
            // a bad setting fails construction.
            string typeName = ConfigurationManager.AppSettings["SerialPortProvider"] ?? typeof(DefaultSerialPortProvider).FullName;
            var provider = (ISerialPortProvider) Activator.CreateInstance(Type.GetType(typeName, true));
            // ReadTimeout is set to 2000 on the provider before it reaches the port manager.
            provider.ReadTimeout = 2000;
            return provider;
        }

        internal PowerBoard(IPowerBoardPort port)
        {
            _pool = new EventPool<PowerBoardEvent>();

            _port = port;
            // The handler is attached before Open, so any command completion raised once the port
            // is open reaches OnPortCommandCompleted.
            _port.CommandCompleted += OnPortCommandCompleted;
            _port.Open();
            _upgradingFirmware = false;
        }

        public void Dispose()
        {
            // SuppressFinalize after CleanUp keeps the finalizer from running CleanUp again.
            CleanUp();
            GC.SuppressFinalize(this);
        }

        public void ClearAllSubscriptions()
        {
            // Drops every subscription in the pool; later replies are still posted but reach no
            // handler until Subscribe is called again.
            _pool.Clear();
        }

        #region Commands and events

        /// <summary>
        /// Setting commands carry preset arguments from PowerBoardHelper, which go ahead of the
        /// caller's values; action commands carry none.
        /// </summary>
        internal IPowerBoardCommand CreateCommandFor(PowerBoardSetting setting)
        {
            CheckDisposed();
            return new PowerBoardCommand(setting, _port);
        }

        internal IPowerBoardCommand CreateCommandFor(PowerBoardAction action)
        {
            CheckDisposed();
            return new PowerBoardCommand(action, _port);
        }

        private void ExecuteCommand(IPowerBoardCommand cmd, params int[] args)
        {
            // While a firmware upgrade is running the command is dropped silently: nothing is
            // written and no reply event follows.
            if (!_upgradingFirmware)
            {
                cmd.Execute(args);
            }
        }

        private void ExecuteSetSerialCommand(IPowerBoardCommand cmd, string args)
        {
            if (!_upgradingFirmware)
            {
                cmd.ExecuteSetSerialCommand(args);
            }
        }

        /// <summary>
        /// Subscribe to one type of event sent from the powerboard. The eventargs can be used
        /// for information sent together with the event.
        /// </summary>
        public void Subscribe<TEventArgs>(PowerBoardEvent id,
                                          EventHandler<TEventArgs> sink) where TEventArgs : PowerBoardEventArgs
        {
            CheckDisposed();
            _pool.Subscribe(id, sink);
        }

        public void RefreshSetting(PowerBoardSetting setting)
        {
            CheckDisposed();
            // The setting's command is sent with only its preset arguments; the result arrives
            // later as an event through OnPortCommandCompleted, not as a return value.
            IPowerBoardCommand cmd = CreateCommandFor(setting);
            ExecuteCommand(cmd);
        }

        public void RefreshAllSettings(bool fromEEProm)
        {
            var settings = new List<PowerBoardSetting>();
            // Walks every value of PowerBoardSetting and keeps those not in _excluded, so a new
            // enum member is refreshed unless it is added to that set.
            foreach (PowerBoardSetting setting in Enum.GetValues(typeof (PowerBoardSetting)))
            {
                if (!_excluded.ContainsKey(setting))
                {
                    settings.Add(setting);
                }
            }

            RefreshSettings(fromEEProm, settings);
        }

        public void RefreshSettings(bool fromEEProm, IList<PowerBoardSetting> settings)
        {
            CheckDisposed();
            // With fromEEProm the RecallSettings action is written to the port ahead of all the
            // per-setting commands.
            if (fromEEProm)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.RecallSettings);
                ExecuteCommand(cmd);
            }
            // A null list sends only the optional recall; an empty list logs a count of 0 and
            // sends nothing more.
            if (settings != null)
            {
                Log.InfoFormat("Refreshing {0} setting(s)", settings.Count);

                foreach (PowerBoardSetting setting in settings)
                {
                    IPowerBoardCommand cmd = CreateCommandFor(setting);
                    ExecuteCommand(cmd);
                }
            }
        }

        public void SetRgbLedValue(RgbLedId led, RgbLedState value)
        {
            CheckDisposed();
            if ((led & RgbLedId.Led1) == RgbLedId.Led1)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.RgbLed1Value);
                ExecuteCommand(cmd, value.R, value.G, value.B, value.I);
            }
            if ((led & RgbLedId.Led2) == RgbLedId.Led2)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.RgbLed2Value);
                ExecuteCommand(cmd, value.R, value.G, value.B, value.I);
            }
        }

        public void SetLcdBacklight(LcdBacklightLevel level)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.LcdBacklightLevel);
            ExecuteCommand(cmd, (int) level);
            // The backup is written after the command call whether or not ExecuteCommand sent it,
            // so during a firmware upgrade the backup and the board can differ.
            new PowerBoardSettingsBackup().LcdBacklight = level;
        }

        public void SetSerialNumber(string serialNumber)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.SerialNumber);
            // The serial number goes to the port as a string through WriteSerialNumber instead of
            // the integer-argument path.
            ExecuteSetSerialCommand(cmd, serialNumber);
        }
        
        public void SetLcdBacklightLevelParameters(LcdBacklightLevelParameters parameters)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.LcdBacklightA);
            // LcdBacklightA takes four values after its preset arguments: the level as an int,
            // then A, B and M.
            ExecuteCommand(cmd, (int) parameters.Level, parameters.A, parameters.B, parameters.M);
            new PowerBoardSettingsBackup().WriteLcdBacklightLevelParameters(parameters);
        }

        public void SetLcdMode(LcdMode mode)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.LcdMode);
            ExecuteCommand(cmd, (int) mode);
        }

        public void SetLcdSuspendAllowed(bool allowed)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.SuspendAllow);
            // Booleans go to the board as 1 for true and 0 for false; this setting has no backup
            // entry.
            ExecuteCommand(cmd, allowed ? 1 : 0);
        }

        public void SetAudioChannel(AudioChannel channel)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.AudioChannel);
            ExecuteCommand(cmd, (int) channel);
            new PowerBoardSettingsBackup().AudioChannel = channel;
        }

        public void SetHeadPhoneOutputEnabled(bool enabled)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.HeadPhoneOutputEnabled);
            ExecuteCommand(cmd, enabled ? 1 : 0);
            new PowerBoardSettingsBackup().HeadphoneOutput = enabled;
        }

        public void SetBlueToothEnabled(bool enabled, bool sentFromLicensingApi)
        {
            CheckDisposed();
            // Enabling needs flight mode off and a Bluetooth license; disabling is always sent.
            // With flight mode on, enabled=true sends nothing and enabled=false sends 0.
            if ((!FlightModeEnabled && CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Bluetooth)) || !enabled)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.BluetoothEnabled);
                ExecuteCommand(cmd, enabled ? 1 : 0);

                // Calls coming from the licensing path leave the backup value unchanged; only
                // other callers update it.
                if (!sentFromLicensingApi)
                {
                    // Update value for our settings backup.
                    new PowerBoardSettingsBackup().Bluetooth = enabled;
                }
            }
        }

        public void SetGpsEnabled(bool enabled, bool sentFromLicensingApi)
        {
            CheckDisposed();
            // Same gate as Bluetooth, but sentFromLicensingApi has no effect here and no backup is
            // written.
            if ((!FlightModeEnabled && CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Gps)) || !enabled)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.GpsEnabled);
                ExecuteCommand(cmd, enabled ? 1 : 0);

                //no extra settings saving needed.
                //extended GPS setup would need to have settings saved
            }
        }

        public void SetTiraEnabled(bool enabled, bool sentFromLicensingApi)
        {
            CheckDisposed();
            // Tira is gated only by its license; flight mode is not checked.
            if (CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Tira) || !enabled)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.TiraEnabled);
                ExecuteCommand(cmd, enabled ? 1 : 0);

                if (!sentFromLicensingApi)
                {
                    // Update value for our settings backup.
                    new PowerBoardSettingsBackup().Tira = enabled;
                }
            }
        }

        public void SetJoystickEnabled(bool enabled)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.JoystickEnabled);
            ExecuteCommand(cmd, enabled ? 1 : 0);
        }

        public void SetWLanRfEnabled(bool enabled, bool sentFromLicensingApi)
        {
            CheckDisposed();
            // Flight mode and license gate enabling as for the other radios; disabling always goes
            // through.
            if ((!FlightModeEnabled && CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.WLanRF)) || !enabled)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.WLanRfDisabled);
                // The board setting is inverted (a disabled flag), so enabled=true sends 0 and
                // enabled=false sends 1, while the backup stores the enabled value itself.
                ExecuteCommand(cmd, enabled ? 0 : 1);

                if (!sentFromLicensingApi)
                {
                    // Update value for our settings backup.
                    new PowerBoardSettingsBackup().Wlan = enabled;
                }
            }
        }

        public void SetPowerSwitchRoute(PowerSwitchRouting routing)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.PowerSwitchRouting);
            ExecuteCommand(cmd, (int) routing);
            new PowerBoardSettingsBackup().PowerSwitchRoute = routing;
        }

        public void SetFanMode(FanMode mode)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.FanMode);
            ExecuteCommand(cmd, (int) mode);
        }

        public void SetButtonBacklight(bool enabled)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.ButtonBacklightOnLithium);
            ExecuteCommand(cmd, enabled ? 1 : 0);
        }

        public void SetTouchScreenEnabled(bool enabled)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.TouchEnabled);
            ExecuteCommand(cmd, enabled ? 1 : 0);
        }

        public void StoreSettings()
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.StoreSettings);
            ExecuteCommand(cmd);
        }

        public void RecallSettings()
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.RecallSettings);
            ExecuteCommand(cmd);
        }

        public void ReadEEProm(int address)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.ReadEEProm);
            ExecuteCommand(cmd, address);
        }

        public void WriteEEProm(int address, int data)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.WriteEEProm);
            ExecuteCommand(cmd, address, data);
        }

        public void GsmIgnite()
        {
            CheckDisposed();
            // Ignition needs flight mode off and a GSM license; when refused, nothing is logged or
            // sent. GsmKill below has no such gate.
            if (!FlightModeEnabled && CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Gsm))
            {
                Log.InfoFormat("Turning on GSM function.");
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.GsmIgnite);
                ExecuteCommand(cmd);
            }
        }

        public void GsmKill()
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.GsmKill);
            ExecuteCommand(cmd);
        }

        public void ReadAndClearPowerMeter()
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.ReadAndClearPowerMeter);
            ExecuteCommand(cmd);
        }

        public void SetExternalPowerEnabled(short mode)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.ExternalPowerEnabled);
            // The short mode is widened to int and sent as the only argument after the preset
            // ones.
            ExecuteCommand(cmd, mode);
        }

        public void SetMountedModeAllow(int value)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.MountedModeOperationAllow);
            ExecuteCommand(cmd, value);
        }

        public void SetSpeakerOperationAllow(int value)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.SpeakerOperationAllow);
            ExecuteCommand(cmd, value);
        }

        public void SetThermalManagementMode(ThermalManagementMode mode)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.ThermalManagementMode);
            ExecuteCommand(cmd, (int) mode);
            new PowerBoardSettingsBackup().ThermalManagementMode = mode;
        }

        public void PushResetButton()
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.PushReset);
            ExecuteCommand(cmd);
        }

        public void SetFanControlTemperature(int fanOnTemperaturePortable, int fanOffTemperaturePortable, int fanOnTemperatureMounted, int fanOffTemperatureMounted)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.FanControlTemperature);
            ExecuteCommand(cmd, fanOnTemperaturePortable, fanOffTemperaturePortable, fanOnTemperatureMounted, fanOffTemperatureMounted);
        }

        public void SetAudioInverted(bool inverted)
        {
            CheckDisposed();
            IPowerBoardCommand cmd = CreateCommandFor(PowerBoardSetting.AudioInverted);
            ExecuteCommand(cmd, inverted ? 1 : 0);
            new PowerBoardSettingsBackup().AudioInverted = inverted;
        }

        public void BeginFirmwareUpgrade()
        {
            // Skips CheckDisposed. Call order is BeginFirmwareUpgrade, then FirmwareUpgrade for
            // each line, then EndFirmwareUpgrade; in between, every other command is dropped.
            _upgradingFirmware = true;
        }

        public void FirmwareUpgrade(int linenumber, string content)
        {
            CheckDisposed();
            // Lines are written only between Begin and End; otherwise the line is logged and
            // discarded. The command is run directly because ExecuteCommand would drop it while
            // the flag is set.
            if (_upgradingFirmware)
            {
                IPowerBoardCommand cmd = CreateCommandFor(PowerBoardAction.FirmwareUpgrade);
                cmd.ExecuteFirmwareUpgrade(linenumber, content);
            }
            else
            {
                Log.Warn("Firmware upgrade not started, ignoring lineupgrade-command.");
            }
        }

        public void EndFirmwareUpgrade()
        {
            // Clearing the flag lets ExecuteCommand and ExecuteSetSerialCommand send again;
            // dropped commands are not replayed.
            _upgradingFirmware = false;
        } 

        #endregion
        /// <summary>
        /// instead of subscribing to each event, we decided to break down the creating and posting of events here
        /// this will help with grouping and event management (subscribe, unsubscribe etc) if the need arises.
        /// i.e. create events that subscribe to other events.
        /// </summary>
        private void OnPortCommandCompleted(object sender, PortCommandEventArgs e)
        {
            // A failed command is only logged here; the event is still built and posted below with
            // Success false, so subscribers see failures too.
            if (!e.Command.Success)
            {
                Log.ErrorFormat("Command unsuccessful: Command-><{0}>, Response-><{1}>, Err1->{2}, Err2->{3}",
                                e.Command.Command, e.Command.Response, e.Command.Errors, e.Command.DetailedErrors);
            }
            try
            {
                // The event-args type is found by reflection and must have a public constructor
                // taking (PowerBoardEvent, bool, string); if it has none, GetConstructor returns
                // null and Invoke throws, which the catch below logs.
                Type eventType = PowerBoardHelper.GetEventTypeForCommand(e.Command.ID);
                ConstructorInfo ci =
                    eventType.GetConstructor(new Type[] {typeof (PowerBoardEvent), typeof (bool), typeof (string)});
                PowerBoardEvent eventName = PowerBoardHelper.GetEventTagForCommand(e.Command.ID);
                var args = (PowerBoardEventArgs) ci.Invoke(new object[] {eventName, e.Command.Success, e.Command.Response});
                _pool.PostEvent(eventName, this, args, false);
            }
            catch (Exception ex)
            {
                // Any lookup, construction or posting failure is logged with the command ID and
                // not passed back to the port.
                Log.ErrorFormat(ex, "Error: Cmd ID->{0}", e.Command.ID);
            }
        }


        private void CleanUp()
        {
            // The _disposed flag makes CleanUp run once, whether it is reached from Dispose or the
            // finalizer, and it is set first so later calls to CheckDisposed throw.
            if (!_disposed)
            {
                _disposed = true;

                if (_pool != null)
                {
                    _pool.Clear();
                }

                if (_port != null)
                {
                    _port.Dispose();
                }
            }
        }

        private void CheckDisposed()
        {
            if (_disposed)
            {
                // ToString supplies the object name reported in the exception.
                throw new ObjectDisposedException(ToString());
            }
        }

        ~PowerBoard()
        {
            // Runs only when Dispose was never called, since Dispose suppresses finalization.
            CleanUp();
        }

        /// <summary>
        /// State changed EventHandler. Updates the in-memory radio state from a successful powerboard response.
        /// </summary>
        public void OnWirelessRadioConnectionChanged(object sender, PowerBoardEventArgs args)
        {
            // Unsuccessful replies leave the flags as they were. Each cast assumes the args type
            // matches the event ID, so args of another type for one of these IDs throw
            // InvalidCastException.
            if (args.Success)
            {
                if (args.ID == PowerBoardEvent.BluetoothOnOffResponse)
                {
                    BluetoothEnabled = ((EnabledEventArgs) args).Enabled;
                }
                else if (args.ID == PowerBoardEvent.WirelessLanStateResponse)
                {
                    WLanEnabled = ((WLanRfEnabledEventArgs) args).Enabled;
                }
                else if (args.ID == PowerBoardEvent.GpsOnOffResponse)
                {
                    GpsEnabled = ((EnabledEventArgs) args).Enabled;
                }
            }
        }
    }
}
