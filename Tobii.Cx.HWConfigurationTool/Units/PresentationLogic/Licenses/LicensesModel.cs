/*
 * Shows, for each licensable hardware unit, a text about its license, and lets the view add a new
 * license code. Each property fetches the current license list, keeps the codes whose hardware
 * flags include the unit, and shows the first one. If none match, it shows a trial notice or a
 * non-breaking space instead. When the licensing API reports a change, any unit that is on but no
 * longer licensed is switched off on CxApi.Instance before the five text properties are refreshed.
 */
using System;
using System.Collections.Generic;
using Tobii.Cx.Common;
using Tobii.Cx.Client;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Licenses
{
    public class LicensesModel : BaseModel
    {
       public LicensesModel()
        {   
            LicensingApi.Instance.Subscribe (LicenseChangedEvent);
        }

        /// <summary>
        /// Returns LicensingApi's result directly. The view is refreshed through the
        /// license-changed subscription, not here.
        /// </summary>
        public bool AddLicense(string license)
        {
            return LicensingApi.Instance.AddLicense(license);
        }

        public string WLanLicenseData
        {
            get { return GetFirstPresentDeviceData(LicHardwareFlags.WLan); }
        }

        public string GsmLicenseData
        {
            get { return GetFirstPresentDeviceData(LicHardwareFlags.Gsm); }
        }

        public string GpsLicenseData
        {
            get { return GetFirstPresentDeviceData(LicHardwareFlags.Gps); }
        }

        public string BluetoothLicenseData
        {
            get { return GetFirstPresentDeviceData(LicHardwareFlags.Bluetooth); }
        }

        public string IrLicenseData
        {
            get { return GetFirstPresentDeviceData(LicHardwareFlags.EyeTracking); }
        }

       /// <summary>
       /// With several matching licenses, only the first one in the order LicensingApi returns is
       /// shown.
       /// </summary>
       private static string GetFirstPresentDeviceData(LicHardwareFlags device)
        {
            string result = string.Empty;

            List<string> presentDeviceData = PresentDeviceData(device);
            if (presentDeviceData.Count > 0)
            {
                result = presentDeviceData[0];
            }
            return result;
            
        }

        private static List<string> PresentDeviceData(LicHardwareFlags device)
        {
            var licenseFiles = new List<string>();

            var licenseDatas = LicensingApi.Instance.GetLicenseData();
            if (licenseDatas != null)
            {
                foreach (LicenseListData licenseData in licenseDatas)
                {
                    // The mask test needs every bit of device to be set. For example, a license
                    // for WLan and Gps matches a WLan query, but not a query for WLan plus Gsm.
                    if ((licenseData.licensedHardware & device) == device)
                    {
                        licenseFiles.Add(licenseData.licenseCode);
                    }
                }
            }
            if (licenseFiles.Count == 0)
            {
                // During a trial, every unit without a matching license shows the same days-left
                // line.
                if (LicensingApi.Instance.IsTrying)
                {
                    licenseFiles.Add(string.Format("Trial: {0} days left.", LicensingApi.Instance.TrialTimeLeft));
                }
                else
                {
                    // A non-breaking space makes the entry a non-empty but invisible string.
                    licenseFiles.Add("\u00A0");
                    Log.Debug("PresentDeviceData: No licenses.");
                }
            }
            return licenseFiles;
        }

       private void LicenseChangedEvent(object sender, LicenseEventArgs a)
        {
            // Switching units off first means their CxApi change notifications fire before the
            // license texts refresh.
            ValidateEnabledUnitsAllowed();

            NotifyPropertyChanged("WLanLicenseData");
            NotifyPropertyChanged("BluetoothLicenseData");
            NotifyPropertyChanged("GsmLicenseData");
            NotifyPropertyChanged("GpsLicenseData");
            NotifyPropertyChanged("IrLicenseData");
        }
       
       private void ValidateEnabledUnitsAllowed()
       {
           // A unit is written only when it is on and its license is gone. Licensed or already-off
           // units are left alone, and nothing is switched on here.
           if (!LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.WLan) && CxApi.Instance.WLanRfEnabled)
           {
               CxApi.Instance.WLanRfEnabled = false;
           }
           if (!LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.Bluetooth) && CxApi.Instance.BlueToothEnabled)
           {
               CxApi.Instance.BlueToothEnabled = false;
           }
           if (!LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.Gsm) && CxApi.Instance.GsmEnabled)
           {
               CxApi.Instance.GsmEnabled = false;
           }
           if (!LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.Gps) && CxApi.Instance.GpsEnabled)
           {
               CxApi.Instance.GpsEnabled = false;
           }
           if (!LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.EyeTracking) && CxApi.Instance.TiraEnabled)
           {
               CxApi.Instance.TiraEnabled = false;
           }
       }

    }
}
