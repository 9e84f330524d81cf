using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tobii.Cx.HWConfigurationTool.InputListener.ConnectionWatchdog
{
    /// <summary>
    /// A notice shown without taking the focus, in the lower right corner of the work area, above
    /// the other windows. Its texts are resource keys of the application's resources. A click
    /// closes it, and so does the end of NotificationDuration once Notify was called.
    /// </summary>
    public partial class NotifierWindow : Window
    {
        private static readonly TimeSpan NotificationDuration = TimeSpan.FromSeconds(10);
        private const double ScreenMargin = 8;

        private DispatcherTimer _closeTimer;

        public NotifierWindow()
        {
            InitializeComponent();
        }

        public void ChangeMessageByResource(string resourceKey)
        {
            MessageText.SetResourceReference(TextBlock.TextProperty, resourceKey);
        }

        public void ChangeHeaderByResource(string resourceKey)
        {
            HeaderText.SetResourceReference(TextBlock.TextProperty, resourceKey);
        }

        /// <summary>
        /// Calls the user's attention to the shown notice with the system's notification sound, and
        /// closes it after NotificationDuration.
        /// </summary>
        public void Notify()
        {
            SystemSounds.Asterisk.Play();

            if (_closeTimer == null)
            {
                _closeTimer = new DispatcherTimer { Interval = NotificationDuration };
                _closeTimer.Tick += (sender, e) => Close();
            }
            _closeTimer.Stop();
            _closeTimer.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
            }
            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var workArea = SystemParameters.WorkArea;
            Left = workArea.Right - ActualWidth - ScreenMargin;
            Top = workArea.Bottom - ActualHeight - ScreenMargin;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
