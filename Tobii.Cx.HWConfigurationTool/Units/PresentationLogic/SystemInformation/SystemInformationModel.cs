/*
 * Presentation model for the system information view. It supplies a fixed application name and the
 * running assembly's version. It subscribes to LicensingApi, and on every license change it raises
 * notifications for five license-data property names so that bound views re-read them.
 */
using System.Reflection;
using Tobii.Cx.Client;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.SystemInformation
{
    public class SystemInformationModel : BaseModel
    {
        public SystemInformationModel()
        {
            LicensingApi.Instance.Subscribe(LicenseChangedEvent);
        }

        public string ApplicationName
        {
            get
            {
                return "C-Series Hardware Options:";
            }
        }

        public string ApplicationVersion
        {
            get
            {
                // Formats the version of the assembly that contains this code, as
                // major.minor.build.revision.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        private void LicenseChangedEvent(object sender, Common.Licenses.LicenseEventArgs a)
        {
            NotifyPropertyChanged("WLanLicenseData");
            NotifyPropertyChanged("BluetoothLicenseData");
            NotifyPropertyChanged("IrLicenseData");
            NotifyPropertyChanged("GsmLicenseData");
            NotifyPropertyChanged("GpsLicenseData");
        }
    }
}
