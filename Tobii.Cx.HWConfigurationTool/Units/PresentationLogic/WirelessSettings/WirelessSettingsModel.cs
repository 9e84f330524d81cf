/*
 * Presentation model for the radio settings. Availability of each radio comes from the
 * LicensingApi hardware flags, and the enabled states are read and written live on CxApi.Instance.
 * Each setter records the value from before the first edit, as 0 or 1 in an int field where -1
 * means untouched. OnViewClosing writes the recorded values back when RevertSettings is set.
 * Subscriptions to license changes and to CxApi property changes keep the view's bindings
 * refreshed.
 */
using System;
using System.ComponentModel;
using Tobii.Cx.Client;
using Tobii.Cx.Common.Licenses;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.WirelessSettings
{
    public class WirelessSettingsModel : BaseModel
    {
        /// <summary>
        /// Convert.ToInt16 stores false as 0 and true as 1. -1 means the setting was not edited,
        /// and such settings are skipped on revert.
        /// </summary>
        private int _flightModeRevertValue = -1;
        private int _bluetoothEnabledRevertValue = -1;
        private int _wlanEnabledRevertValue = -1;
        private int _gsmEnabledRevertValue = -1;
        private int _gpsEnabledRevertValue = -1;

        public WirelessSettingsModel()
        {
            LicensingApi.Instance.Subscribe(LicenseChangedEvent);
            CxApi.Instance.PropertyChanged += CxApiPropertyChanged;
        }

        /// <summary>
        /// Queried from LicensingApi on every read. LicenseChangedEvent notifies this property so
        /// that the view re-reads it.
        /// </summary>
        public bool IsWLanAvailable
        {
            get
            {
                return LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.WLan);
            }
        }

        public bool IsBluetoothAvailable
        {
            get
            {
                return LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.BTooth);
            }
        }

        public bool IsGsmAvailable
        {
            get
            {
                return LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.GSM);
            }
        }

        public bool IsGpsAvailable
        {
            get
            {
                return LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.GPS);
            }
        }

        /// <summary>
        /// Only the first edit records a value. For example, if FlightMode starts true and is then
        /// set to false, true and false, the field holds 1, and a revert restores true.
        /// </summary>
        public bool FlightMode
        {
            get
            {
                return CxApi.Instance.FlightMode;
            }
            set
            {
                if (_flightModeRevertValue == -1)
                {
                    _flightModeRevertValue = Convert.ToInt16(CxApi.Instance.FlightMode);
                }
                CxApi.Instance.FlightMode = value;
            }
        }

        /// <summary>
        /// Uses the same first-edit snapshot pattern as FlightMode, applied to GSM.
        /// </summary>
        public bool GsmEnabled
        {
            get
            {
                return CxApi.Instance.GsmEnabled;
            }
            set
            {
                if (_gsmEnabledRevertValue == -1)
                {
                    _gsmEnabledRevertValue = Convert.ToInt16(CxApi.Instance.GsmEnabled);
                }
                CxApi.Instance.GsmEnabled = value;
            }
        }

        public bool GpsEnabled
        {
            get
            {
                return CxApi.Instance.GpsEnabled;
            }
            set
            {
                if (_gpsEnabledRevertValue == -1)
                {
                    _gpsEnabledRevertValue = Convert.ToInt16(CxApi.Instance.GpsEnabled);
                }
                CxApi.Instance.GpsEnabled = value;
            }
        }

        public bool WLanRfEnabled
        {
            get
            {
                return CxApi.Instance.WLanRfEnabled;
            }
            set
            {
                if (_wlanEnabledRevertValue == -1)
                {
                    _wlanEnabledRevertValue = Convert.ToInt16(CxApi.Instance.WLanRfEnabled);
                }
                CxApi.Instance.WLanRfEnabled = value;
            }
        }

        public bool BlueToothEnabled
        {
            get
            {
                return CxApi.Instance.BlueToothEnabled;
            }
            set
            {
                if (_bluetoothEnabledRevertValue == -1)
                {
                    _bluetoothEnabledRevertValue = Convert.ToInt16(CxApi.Instance.BlueToothEnabled);
                }
                CxApi.Instance.BlueToothEnabled = value;
            }
        }

        /// <summary>
        /// Inverts CxApi's UnitHasNoRadioModules. It is refreshed when CxApi reports a SerialNumber
        /// change.
        /// </summary>
        public bool UnitHasRadioModules
        {
            get
            {
                return !CxApi.Instance.UnitHasNoRadioModules;
            }
        }

        /// <summary>
        /// The five radio state names are forwarded unchanged. A SerialNumber change is mapped to
        /// UnitHasRadioModules instead.
        /// </summary>
        private void CxApiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FlightMode" || 
                e.PropertyName == "GsmEnabled" || 
                e.PropertyName == "GpsEnabled" || 
                e.PropertyName == "WLanRfEnabled" || 
                e.PropertyName == "BlueToothEnabled")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName == "SerialNumber")
            {
                NotifyPropertyChanged("UnitHasRadioModules");
            }
        }

        /// <summary>
        /// Restores only the settings that were edited, in the order flight mode, WLAN, Bluetooth,
        /// GSM, then GPS. Convert.ToBoolean turns 1 back into true and 0 into false.
        /// </summary>
        internal override void OnViewClosing()
        {
            if (RevertSettings)
            {
                if (_flightModeRevertValue > -1)
                {
                    CxApi.Instance.FlightMode = Convert.ToBoolean(_flightModeRevertValue);
                }
                if (_wlanEnabledRevertValue > -1)
                {
                    CxApi.Instance.WLanRfEnabled = Convert.ToBoolean(_wlanEnabledRevertValue);
                }
                if (_bluetoothEnabledRevertValue > -1)
                {
                    CxApi.Instance.BlueToothEnabled = Convert.ToBoolean(_bluetoothEnabledRevertValue);
                }
                if (_gsmEnabledRevertValue > -1)
                {
                    CxApi.Instance.GsmEnabled = Convert.ToBoolean(_gsmEnabledRevertValue);
                }
                if (_gpsEnabledRevertValue > -1)
                {
                    CxApi.Instance.GpsEnabled = Convert.ToBoolean(_gpsEnabledRevertValue);
                }
            }
        }

        /// <summary>
        /// Raises notifications for both the availability properties and the enabled-state
        /// properties, so the view re-reads all of them after any license change.
        /// </summary>
        private void LicenseChangedEvent(object sender, LicenseEventArgs a)
        {
            NotifyPropertyChanged("IsWLanAvailable");
            NotifyPropertyChanged("IsBluetoothAvailable");
            NotifyPropertyChanged("IsGsmAvailable");
            NotifyPropertyChanged("IsGpsAvailable");
            NotifyPropertyChanged("GsmEnabled");
            NotifyPropertyChanged("GpsEnabled");
            NotifyPropertyChanged("WLanRfEnabled");
            NotifyPropertyChanged("BlueToothEnabled");
        }
    }
}
