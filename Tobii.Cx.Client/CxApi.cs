using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceProcess;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// The client of the service's power-board API. Its properties mirror the board: each follows
    /// the events the service sends back, raising PropertyChanged with its own name when the value
    /// changes. A setter only asks the service; the property changes when the board's answer
    /// comes back as an event. Events arrive on WCF threads, not on a UI thread.
    /// </summary>
    public class CxApi : INotifyPropertyChanged
    {
        /// <summary>The Windows service's name (TobiiCxService.ServiceName).</summary>
        private const string CxServiceName = "Tobii Cx Service";

        private const HwModules RadioModules = HwModules.WLan | HwModules.Gsm | HwModules.Gps | HwModules.Bluetooth;

        private static readonly PowerSwitchRouting[] RoutingBits =
            {
                PowerSwitchRouting.PowerUpOnSwitch1,
                PowerSwitchRouting.PowerUpOnSwitch2,
                PowerSwitchRouting.PowerDownOnSwitch1,
                PowerSwitchRouting.PowerDownOnSwitch2
            };

        private static readonly CxApi _instance = new CxApi();

        private readonly ServiceChannel<ICxPowerBoardApi> _connection = new ServiceChannel<ICxPowerBoardApi>("CxPowerBoardApi");
        private readonly object _lock = new object();

        private AudioChannel _audioChannel;
        private bool _headPhoneOutputEnabled;
        private LcdBacklightLevel _lcdBacklightLevel;
        private bool _tiraEnabled;
        private bool _blueToothEnabled;
        private bool _wLanRfEnabled;
        private bool _gsmEnabled;
        private bool _gpsEnabled;
        private bool _flightMode;
        private ThermalManagementMode _thermalManagementMode;
        private PowerSwitchRouting _powerSwitchRouting;
        private short _externalPowerMode;
        private int _speakerOperationAllow;
        private int _mountedModeAllow;
        private int _boardTemperature;
        private int _chassiTemperature;
        private int _shutdownTemperatureLimitPortable;
        private string _firmwareVersion;
        private string _serialNumber;

        private CxApi()
        {
        }

        public static CxApi Instance
        {
            get { return _instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Windows service

        /// <summary>
        /// The state of the Windows service; Stopped when it cannot be read, e.g. when the service
        /// is not installed.
        /// </summary>
        public static ServiceControllerStatus CxServiceStatus
        {
            get
            {
                try
                {
                    using (var controller = new ServiceController(CxServiceName))
                    {
                        return controller.Status;
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Could not read the state of " + CxServiceName + ".", e);
                    return ServiceControllerStatus.Stopped;
                }
            }
        }

        /// <summary>
        /// Starts the Windows service and waits up to timeout milliseconds for it to run; throws
        /// when it cannot be started or does not run in time.
        /// </summary>
        public static void StartCxService(int timeout)
        {
            using (var controller = new ServiceController(CxServiceName))
            {
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
            }
        }

        #endregion

        #region Connection

        public bool IsConnected
        {
            get { return _connection.IsConnected; }
        }

        /// <summary>
        /// Opens the channel, subscribes to the board's events and asks the service for all
        /// settings and for the listed ones; their values come back as events. Throws when the
        /// service cannot be reached, leaving the client disconnected.
        /// </summary>
        public void Connect(IList<PowerBoardSetting> settings)
        {
            _connection.Open(new EventSink(this));
            try
            {
                var channel = _connection.Channel;
                channel.Subscribe();
                channel.RefreshAllSettings(false);
                channel.RefreshSettings(false, settings);
            }
            catch
            {
                _connection.Close();
                throw;
            }
        }

        public void Disconnect()
        {
            try
            {
                if (_connection.IsConnected)
                {
                    _connection.Channel.UnSubscribe();
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to unsubscribe from the power board events.", e);
            }
            _connection.Close();
        }

        private ICxPowerBoardApi Channel
        {
            get { return _connection.Channel; }
        }

        #endregion

        #region Board settings

        public AudioChannel AudioChannel
        {
            get { return _audioChannel; }
            set { Channel.SetAudioChannel(value); }
        }

        public bool HeadPhoneOutputEnabled
        {
            get { return _headPhoneOutputEnabled; }
            set { Channel.SetHeadPhoneOutputEnabled(value); }
        }

        public LcdBacklightLevel LcdBacklightLevel
        {
            get { return _lcdBacklightLevel; }
            set { Channel.SetLcdBacklight(value); }
        }

        public bool TiraEnabled
        {
            get { return _tiraEnabled; }
            set { Channel.SetTiraEnabled(value); }
        }

        public bool BlueToothEnabled
        {
            get { return _blueToothEnabled; }
            set { Channel.SetBlueToothEnabled(value); }
        }

        public bool WLanRfEnabled
        {
            get { return _wLanRfEnabled; }
            set { Channel.SetWLanRfEnabled(value); }
        }

        public bool GsmEnabled
        {
            get { return _gsmEnabled; }
            set { Channel.SetGsmEnabled(value); }
        }

        public bool GpsEnabled
        {
            get { return _gpsEnabled; }
            set { Channel.SetGpsEnabled(value); }
        }

        public bool FlightMode
        {
            get { return _flightMode; }
            set { Channel.SetFlightModeEnabled(value); }
        }

        public ThermalManagementMode ThermalManagementMode
        {
            get { return _thermalManagementMode; }
            set { Channel.SetThermalManagementMode(value); }
        }

        public PowerSwitchRouting PowerSwitchRouting
        {
            get { return _powerSwitchRouting; }
            set { Channel.SetPowerSwitchRoute(value); }
        }

        public bool PowerUpOnSwitch1
        {
            get { return HasRoute(PowerSwitchRouting.PowerUpOnSwitch1); }
            set { SetRoute(PowerSwitchRouting.PowerUpOnSwitch1, value); }
        }

        public bool PowerUpOnSwitch2
        {
            get { return HasRoute(PowerSwitchRouting.PowerUpOnSwitch2); }
            set { SetRoute(PowerSwitchRouting.PowerUpOnSwitch2, value); }
        }

        public bool PowerDownOnSwitch1
        {
            get { return HasRoute(PowerSwitchRouting.PowerDownOnSwitch1); }
            set { SetRoute(PowerSwitchRouting.PowerDownOnSwitch1, value); }
        }

        public bool PowerDownOnSwitch2
        {
            get { return HasRoute(PowerSwitchRouting.PowerDownOnSwitch2); }
            set { SetRoute(PowerSwitchRouting.PowerDownOnSwitch2, value); }
        }

        /// <summary>The external power mode: 0 off, 1 on, 2 automatic.</summary>
        public short ExternalPowerMode
        {
            get { return _externalPowerMode; }
            set { Channel.SetExternalPowerEnabled(value); }
        }

        /// <summary>
        /// The board's speaker consent value; one magic number means allowed, any other value
        /// (0 when revoked) not.
        /// </summary>
        public int SpeakerOperationAllow
        {
            get { return _speakerOperationAllow; }
        }

        /// <summary>The board's mounted-mode consent value, as SpeakerOperationAllow.</summary>
        public int MountedModeAllow
        {
            get { return _mountedModeAllow; }
        }

        public int BoardTemperature
        {
            get { return _boardTemperature; }
        }

        public int ChassiTemperature
        {
            get { return _chassiTemperature; }
        }

        public int ShutdownTemperatureLimitPortable
        {
            get { return _shutdownTemperatureLimitPortable; }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        /// <summary>
        /// True when the modules the service reports for this unit (from its licences, which follow
        /// the serial number) hold no radio. Asks the service on each read.
        /// </summary>
        public bool UnitHasNoRadioModules
        {
            get { return (Channel.GetAvailableModules() & RadioModules) == HwModules.None; }
        }

        public void StoreAllSettings()
        {
            Channel.StoreSettings();
        }

        /// <summary>Asks the board for one setting; the value comes back as an event.</summary>
        public void RefreshSetting(PowerBoardSetting setting)
        {
            Channel.RefreshSetting(setting);
        }

        /// <summary>Sets the consent value; permanent also stores it for the current user.</summary>
        public void SetMountedModeAllow(int value, bool permanent)
        {
            Channel.SetMountedModeAllow(value, permanent);
        }

        public void SetSpeakerOperationAllow(int value, bool permanent)
        {
            Channel.SetSpeakerOperationAllow(value, permanent);
        }

        private bool HasRoute(PowerSwitchRouting bit)
        {
            return (_powerSwitchRouting & bit) == bit;
        }

        private void SetRoute(PowerSwitchRouting bit, bool on)
        {
            var routing = _powerSwitchRouting;
            PowerSwitchRouting = on ? routing | bit : routing & ~bit;
        }

        #endregion

        #region Events from the service

        /// <summary>
        /// Takes one event into the mirrored state. Names of one event share its value, and the
        /// service may send an event twice: a value that did not change raises nothing.
        /// </summary>
        private void OnEvent(PowerBoardEventArgs e)
        {
            var info = e as InfoMessageEventArgs;
            if (info != null)
            {
                LogInfoMessage(info);
                return;
            }
            if (e == null || !e.Success)
            {
                return;
            }

            switch (e.ID)
            {
                case PowerBoardEvent.AudioChannel:
                    Update(ref _audioChannel, ((AudioChannelEventArgs)e).Channel, "AudioChannel");
                    break;
                case PowerBoardEvent.HeadphoneOutput:
                    Update(ref _headPhoneOutputEnabled, ((EnabledEventArgs)e).Enabled, "HeadPhoneOutputEnabled");
                    break;
                case PowerBoardEvent.BacklightLevel:
                    Update(ref _lcdBacklightLevel, ((LcdBacklightLevelEventArgs)e).Level, "LcdBacklightLevel");
                    break;
                case PowerBoardEvent.Tir:
                    Update(ref _tiraEnabled, ((EnabledEventArgs)e).Enabled, "TiraEnabled");
                    break;
                case PowerBoardEvent.Bluetooth:
                    Update(ref _blueToothEnabled, ((EnabledEventArgs)e).Enabled, "BlueToothEnabled");
                    break;
                case PowerBoardEvent.WLanRf:
                    // WLanRfEnabledEventArgs turns the board's disable flag into Enabled.
                    Update(ref _wLanRfEnabled, ((EnabledEventArgs)e).Enabled, "WLanRfEnabled");
                    break;
                case PowerBoardEvent.GsmEnabled:
                    Update(ref _gsmEnabled, ((EnabledEventArgs)e).Enabled, "GsmEnabled");
                    break;
                case PowerBoardEvent.Gps:
                    Update(ref _gpsEnabled, ((EnabledEventArgs)e).Enabled, "GpsEnabled");
                    break;
                case PowerBoardEvent.FlightModeEnabled:
                    Update(ref _flightMode, ((EnabledEventArgs)e).Enabled, "FlightMode");
                    break;
                case PowerBoardEvent.ThermalManagementMode:
                    Update(ref _thermalManagementMode, ((ThermalManagementModeEventArgs)e).Mode, "ThermalManagementMode");
                    break;
                case PowerBoardEvent.PowerSwitch:
                    UpdateRouting(((PowerSwitchRoutingEventArgs)e).Routing);
                    break;
                case PowerBoardEvent.ExternalPower:
                    Update(ref _externalPowerMode, (short)((ExternalPowerEventArgs)e).Value, "ExternalPowerMode");
                    break;
                case PowerBoardEvent.SpeakerOperationAllow:
                    Update(ref _speakerOperationAllow, ((IntEventArgs)e).Value, "SpeakerOperationAllow");
                    break;
                case PowerBoardEvent.MountedModeAllow:
                    Update(ref _mountedModeAllow, ((IntEventArgs)e).Value, "MountedModeAllow");
                    break;
                case PowerBoardEvent.Temperature:
                    var temperature = (TemperatureEventArgs)e;
                    Update(ref _boardTemperature, temperature.BoardTemperature, "BoardTemperature");
                    Update(ref _chassiTemperature, temperature.ChassiTemperature, "ChassiTemperature");
                    break;
                case PowerBoardEvent.ShutdownTemperatureLimits:
                    Update(ref _shutdownTemperatureLimitPortable, ((ShutdownTemperatureLimitsEventArgs)e).PortableValue, "ShutdownTemperatureLimitPortable");
                    break;
                case PowerBoardEvent.FirmwareVersion:
                    Update(ref _firmwareVersion, ((TextEventArgs)e).Text, "FirmwareVersion");
                    break;
                case PowerBoardEvent.SerialNumber:
                    Update(ref _serialNumber, ((TextEventArgs)e).Text, "SerialNumber");
                    break;
            }
        }

        private void Update<T>(ref T field, T value, string propertyName)
        {
            lock (_lock)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                {
                    return;
                }
                field = value;
            }
            OnPropertyChanged(propertyName);
        }

        /// <summary>Raises PowerSwitchRouting and each switch property whose bit changed.</summary>
        private void UpdateRouting(PowerSwitchRouting routing)
        {
            PowerSwitchRouting changed;
            lock (_lock)
            {
                changed = _powerSwitchRouting ^ routing;
                _powerSwitchRouting = routing;
            }
            if (changed == PowerSwitchRouting.None)
            {
                return;
            }
            OnPropertyChanged("PowerSwitchRouting");
            foreach (var bit in RoutingBits)
            {
                if ((changed & bit) == bit)
                {
                    // The property names are the bits' names.
                    OnPropertyChanged(bit.ToString());
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static void LogInfoMessage(InfoMessageEventArgs info)
        {
            var text = string.Format("Message from the service: {0} {1} ({2}, {3})", info.MessageKey, info.Text, info.Source, info.Description);
            switch (info.Severity)
            {
                case InfoSeverity.Error:
                    Log.Error(text);
                    break;
                case InfoSeverity.Warn:
                    Log.Warn(text);
                    break;
                default:
                    Log.Info(text);
                    break;
            }
        }

        /// <summary>
        /// Receives the service's events on WCF threads (no synchronization context, so a busy UI
        /// thread cannot block them), one at a time in the order sent, so the mirror ends at the
        /// board's last answer; Reentrant lets a handler call the service meanwhile.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        private sealed class EventSink : ICxPowerBoardCallBack
        {
            private readonly CxApi _owner;

            public EventSink(CxApi owner)
            {
                _owner = owner;
            }

            public void TransmittEvent(PowerBoardEventArgs eventToTransmitt)
            {
                try
                {
                    _owner.OnEvent(eventToTransmitt);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to handle a power board event.", e);
                }
            }
        }

        #endregion
    }
}
