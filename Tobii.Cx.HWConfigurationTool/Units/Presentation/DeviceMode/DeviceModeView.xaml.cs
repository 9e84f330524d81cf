/*
 * Code-behind for a WPF page where the user switches the device between portable and mounted
 * thermal modes. The view creates its own DeviceModeModel, binds it as DataContext and returns it
 * through Model. The two checkbox handlers write the chosen mode into the model. Choosing portable
 * while the chassis is at or above the portable shutdown limit first asks the user to confirm, and
 * a cancel puts the checkboxes back on mounted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.DeviceMode;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.DeviceMode
{

    public partial class DeviceModeView : HwToolPresentationControl
    {
        private readonly DeviceModeModel _model;

        public DeviceModeView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();

            _model = new DeviceModeModel();
            DataContext = _model;
        }

        public override PresentationLogic.BaseModel Model
        {
            get { return _model; }
        }

        private void _checkDeviceModePortable_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkDeviceModePortable.IsChecked == true)
            {
                var userCancelled = false;
                var limit = _model.ShutdownTemperatureLimitPortable;
                var chassisTemperature = _model.ChassisTemperature;
                // The warning needs both readings to be positive, so a reading of 0 or below skips
                // it. For example, a limit of 60 with a chassis reading of 62 warns, while a limit
                // of 0 never warns.
                if (limit > 0 && chassisTemperature > 0 && chassisTemperature >= limit)
                {
                    var window = Window.GetWindow(this);
                    // With no hosting window, no dialog appears and userCancelled stays false, so
                    // the switch to portable goes ahead.
                    if (window != null)
                    {
                        userCancelled = MessageBox.Show(window,
                                                       LocalizedResourceManager.GetTranslation("DeviceMode_TooHotForPortableWarning"), 
                                                       LocalizedResourceManager.GetTranslation("DeviceMode_TooHotForPortableCaption"), 
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Exclamation) == MessageBoxResult.Cancel;
                    }

                }
                if (userCancelled)
                {
                    // Checking Mounted raises the mounted handler, which writes Mounted to the
                    // model. The model setter does nothing if the mode is already Mounted.
                    _checkDeviceModePortable.IsChecked = false;
                    _checkDeviceModeMounted.IsChecked = true;
                }
                else
                {
                    // For Portable, the model setter also asks the device to store all settings.
                    _model.DeviceMode = ThermalManagementMode.Portable;
                }
            }
        }

        private void _checkDeviceModeMounted_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkDeviceModeMounted.IsChecked == true)
            {
                _model.DeviceMode = ThermalManagementMode.Mounted;
            }
        }
    }
}
