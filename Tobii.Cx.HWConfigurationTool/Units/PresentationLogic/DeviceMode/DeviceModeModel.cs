/*
 * Backs the device-mode page by reading and writing the thermal management mode on CxApi.Instance.
 * It also exposes the temperatures and the portable shutdown limit that the view compares. A
 * thread-pool timer asks CxApi to refresh the power-board temperature every five seconds, and the
 * resulting notifications are renamed or split into the names the view binds to. Switching to
 * Portable also asks the device to store all settings. OnViewClosing stops the timer, unsubscribes
 * and restores the mode held before the first change when RevertSettings is set.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.DeviceMode
{
    public class DeviceModeModel : BaseModel
    {
        private readonly Timer _updateBoardTemperatureTimer;
        private int _revertDeviceMode = -1;

        public DeviceModeModel()
        {
            CxApi.Instance.PropertyChanged += CxApi_PropertyChanged;

            // The callback runs on a thread-pool thread, first after 5000 ms and then every 5000
            // ms. It only triggers a refresh; new values arrive through CxApi_PropertyChanged.
            _updateBoardTemperatureTimer = new Timer(UpdateBoardTemperatureTimerCallback);
            _updateBoardTemperatureTimer.Change(5000, 5000);
        }

        public bool MountedModeAllow
        {
            get
            {
                // Mounted mode counts as allowed only for this exact value.
                return CxApi.Instance.MountedModeAllow == Safety.SafetyModel.MountedModeAllowValue;
            }
        }

        public ThermalManagementMode DeviceMode
        {
            get { return CxApi.Instance.ThermalManagementMode; }
            set
            {
                if (CxApi.Instance.ThermalManagementMode != value )
                {
                    if (_revertDeviceMode == -1)
                    {
                        // -1 marks that nothing has changed yet. Only the first change is saved,
                        // so Mounted to Portable to Mounted still reverts to Mounted.
                        _revertDeviceMode = (int)DeviceMode;
                    }
                       
                    CxApi.Instance.ThermalManagementMode = value;
                    if (value == ThermalManagementMode.Portable)
                    {
                        // Only a switch to Portable stores the settings. A failed store is logged
                        // and swallowed, so the mode change itself stays in effect.
                        try
                        {
                            CxApi.Instance.StoreAllSettings();
                        } 
                        catch (Exception ex)
                        {
                            Log.Error("Failed to store settings to EEPROM while setting device mode", ex);
                        }
                    }
                }
            }
        }

        public bool DeviceModePortable
        {
            get { return DeviceMode == ThermalManagementMode.Portable; }
        }

        public bool DeviceModeMounted
        {
            get { return DeviceMode == ThermalManagementMode.Mounted; }
        }

        public int BoardTemperature
        {
            get
            {
                return CxApi.Instance.BoardTemperature;
            }
        }

        public int ChassisTemperature
        {
            // CxApi spells its property ChassiTemperature, and CxApi_PropertyChanged maps that
            // notification onto this name.
            get { return CxApi.Instance.ChassiTemperature; }
        }

        public int ShutdownTemperatureLimitPortable
        {
            get { return CxApi.Instance.ShutdownTemperatureLimitPortable; }
        }

        internal override void OnViewClosing()
        {
            // The page is gone with the window: its polling and its listening end here.
            _updateBoardTemperatureTimer.Dispose();
            CxApi.Instance.PropertyChanged -= CxApi_PropertyChanged;
            // The revert writes straight to CxApi rather than through DeviceMode, so no store of
            // settings follows, even when the revert goes to Portable.
            if (RevertSettings && _revertDeviceMode > -1)
            {
                CxApi.Instance.ThermalManagementMode = (ThermalManagementMode)_revertDeviceMode;
            }
        }

        private void CxApi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ThermalManagementMode")
            {
                NotifyPropertyChanged("DeviceModePortable");
                NotifyPropertyChanged("DeviceModeMounted");
            }
            else if (e.PropertyName == "MountedModeAllow" || e.PropertyName == "BoardTemperature")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName == "ChassiTemperature")
            {
                NotifyPropertyChanged("ChassisTemperature");
            }
        }

        /// <summary>
        /// Being static, the callback holds no reference to the model. Exceptions are caught and
        /// logged because an unhandled exception on a thread-pool thread ends the process.
        /// </summary>
        private static void UpdateBoardTemperatureTimerCallback(object state)
        {
            try
            {
                CxApi.Instance.RefreshSetting(PowerBoardSetting.Temperature);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to refresh temperature setting.", e);
            }
        }
    }
}
