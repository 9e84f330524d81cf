using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.TouchScreen;

using TouchScreenDevice = Tobii.Cx.HWConfigurationTool.Utils.TouchScreen.TouchScreen;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.TouchScreen
{
    /// <summary>
    /// Interaction logic for TouchScreenView.xaml. The page has no model: touch input is turned on
    /// or off in the touch driver at once, and calibration runs in the driver's own window, so
    /// neither OK nor Cancel has anything to apply or revert here.
    /// </summary>
    public partial class TouchScreenView : HwToolPresentationControl
    {
        /// <summary>
        /// Null when no touch device was found; kept open while the window lives, the driver's
        /// handle being closed by its finalizer.
        /// </summary>
        private readonly TouchScreenDevice _touchScreen;

        public TouchScreenView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            try
            {
                _touchScreen = new TouchScreenDevice();
                _touchScreen.OperationCompleted += TouchScreenOperationCompleted;
            }
            catch (Exception e)
            {
                Log.Error("No touch screen to configure.", e);
            }
            RefreshTouchScreenState();
        }

        private bool TouchInstalled
        {
            get { return _touchScreen != null && _touchScreen.TouchInstalled; }
        }

        private void RefreshTouchScreenState()
        {
            _checkTouchScreenEnabled.IsEnabled = TouchInstalled;
            _buttonCalibrate.IsEnabled = TouchInstalled;
            _checkTouchScreenEnabled.IsChecked = TouchInstalled && _touchScreen.TouchScreenEnabled;
        }

        private void _checkTouchScreenEnabled_Click(object sender, RoutedEventArgs e)
        {
            _touchScreen.TouchScreenEnabled = _checkTouchScreenEnabled.IsChecked == true;
            // Shows what the driver now reports, which stays as it was if the change failed.
            RefreshTouchScreenState();
        }

        private void _buttonCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // The calibration screen is parented to this program's window.
            var window = Window.GetWindow(this);
            var handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            _touchScreen.StartCalibration(new HandleRef(this, handle));
        }

        /// <summary>
        /// Raised on the driver's thread when calibration ends.
        /// </summary>
        private void TouchScreenOperationCompleted(object sender, TouchScreenEventArgs e)
        {
            Log.InfoFormat("Touch screen {0} ended: {1}, EEPROM verified: {2}.", e.OperationType, e.OperationStatus, e.EEPromVerifiedOk);
            Dispatcher.BeginInvoke(new Action(RefreshTouchScreenState));
        }
    }
}
