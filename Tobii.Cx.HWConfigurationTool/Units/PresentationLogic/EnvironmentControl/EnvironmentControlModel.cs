/*
 * Exposes whether the eye-tracking hardware is licensed, along with the TiraEnabled switch on
 * CxApi.Instance. It listens to both licensing changes and CxApi property changes to refresh the
 * view. On closing with RevertSettings set, it writes back the TiraEnabled value held before the
 * first change.
 */
using System;
using Tobii.Cx.Common;
using Tobii.Cx.Client;
using Tobii.Cx.Common.Licenses;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.EnvironmentControl
{
    public class EnvironmentControlModel : BaseModel
    {
        private int _irEnabledRevertValue = -1;

        public EnvironmentControlModel()
        {
            LicensingApi.Instance.Subscribe(LicenseChangedEvent);
            CxApi.Instance.PropertyChanged += Instance_PropertyChanged;
        }
        

        public bool IsIrAvailable
        {
            get
            {
                bool isIrLicenced = LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.EyeTracking);
                return (isIrLicenced);
            }
        }

        public bool TiraEnabled
        {
            get
            {
                return CxApi.Instance.TiraEnabled;
            }
            set 
            {
                // The setter writes even an unchanged value. Its first call records the prior
                // state as 0 or 1.
                if (_irEnabledRevertValue == -1)
                {
                 _irEnabledRevertValue= Convert.ToInt16(CxApi.Instance.TiraEnabled);
                }

                CxApi.Instance.TiraEnabled = value;
            }
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TiraEnabled")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        internal override void OnViewClosing()
        {
            if (RevertSettings && _irEnabledRevertValue > -1)
            {
                CxApi.Instance.TiraEnabled = Convert.ToBoolean(_irEnabledRevertValue);
            }
        }
        
        /// <summary>
        /// A license change can alter IR availability, and LicensesModel may switch TiraEnabled
        /// off, so both names are refreshed.
        /// </summary>
        private void LicenseChangedEvent(object sender, LicenseEventArgs a)
        {
            NotifyPropertyChanged("IsIrAvailable");
            NotifyPropertyChanged("TiraEnabled");
        }
    }
}
