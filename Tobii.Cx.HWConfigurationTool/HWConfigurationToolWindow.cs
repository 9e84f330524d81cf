/*
 * Starts the tool in a fixed order: it applies localized resources, waits for the background
 * service to run (retrying, then asking the user), shows placeholder loading pages, and connects
 * to the service on a worker delegate before swapping in the real configuration pages on the UI
 * thread. One object array holds the pages and is shared by the list box, startup-page selection,
 * separator counting and closing. Closing passes each page model the revert choice, stores all
 * settings through the service, then disconnects both service APIs as the window closes. A
 * trailing command-line word can choose the first page shown.
 */
namespace Tobii.Cx.HWConfigurationTool
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Client;
    using Logging;
    using Properties;
    using Units.Presentation;
    using Units.Presentation.Audio;
    using Units.Presentation.Backlight;
    using Units.Presentation.Buttons;
    using Units.Presentation.DeviceMode;
    using Units.Presentation.EnvironmentControl;
    using Units.Presentation.Licenses;
    using Units.Presentation.Safety;
    using Units.Presentation.Switches;
    using Units.Presentation.SystemInformation;
    using Units.Presentation.TouchScreen;
    using Units.Presentation.WirelessSettings;
    using Utils;
    using Utils.LocalizedResources;
    using Common;

    /// <summary>
    /// Interaction logic for HWConfigurationToolWindow.xaml
    /// </summary>
    public partial class HWConfigurationToolWindow : Window
    {
        /// <summary>
        /// Items bound to the page list box: the LoadProgressPage placeholders first, then the real
        /// views, with Separator entries mixed in. The array is replaced whole, never edited in
        /// place. Separators take a list slot but are not counted as pages, which is why page
        /// numbers and list indexes differ after the first separator.
        /// </summary>
        private object[] _presentationControls;

        #region Constructors

        /// <summary>
        /// Runs on the UI thread before the window is shown, so the service checks here block
        /// startup; the slow part, connecting, is moved to a worker so the window can appear
        /// meanwhile.
        /// </summary>
        public HWConfigurationToolWindow()
        {
            this.InitializeComponent();
            LoadLocalizedResources(this.Resources);
            // Can block for a long time: the automatic retries sleep 9000 ms each, up to 27
            // seconds in all, before any dialog appears.
            this.CxServiceStatusValidation();
            // The placeholders are bound synchronously before the worker starts, so the list
            // always has items and the worker's queued InitPages replaces them later.
            this.InitLoadProgressPages();
            // If ConnectCxService throws, the exception is logged and InitPages is still queued, so
            // the loading pages are replaced.
            new Action(() =>
                           {
                               // Delegate.BeginInvoke runs this lambda on a thread-pool thread, so
                               // ConnectCxService does not run on the UI thread.
                               try
                               {
                                   this.ConnectCxService();
                               }
                               catch (Exception e)
                               {
                                   Log.Error("Failed to connect to the service.", e);
                               }
                               // InitPages calls FindResource and sets ItemsSource, which must
                               // happen on the window's own thread, so it is queued on the
                               // dispatcher rather than called here.
                               this.Dispatcher.BeginInvoke(new Action(this.InitPages));
                           }).BeginInvoke(null, null);

            // Sets title and icon; these do not depend on the service connection.
            this.InitWindow();
            // Fitting to the screen waits for Loaded, when the window has been laid out.
            this.Loaded += this.WindowLoaded;
        }

        /// <summary>
        /// Applies translations to the given dictionary using the settings culture, or the OS user
        /// locale when no valid culture is set. Any failure is only logged, so the window still
        /// opens.
        /// </summary>
        internal static void LoadLocalizedResources(ResourceDictionary resources)
        {
            try
            {
                // CulturePreference returns null for a missing or unsupported name; the user's
                // default locale ID from the OS is then used.
                var culture = CulturePreference ?? new System.Globalization.CultureInfo(Utils.Win32.Kernel32.GetUserDefaultLCID());
                LocalizedResourceManager.ApplyResources(culture, resources);
            }
            catch (System.Exception exception)
            {
                Log.Error("Error applying localized resources.", exception);
            }
        }

        /// <summary>
        /// The selected user culture can either be set per user or per application. 
        ///  If no culture have been selected we fallback to OS level culture if not set to invariant culture.
        /// </summary> 
        static System.Globalization.CultureInfo CulturePreference
        {
            get
            {
                // The per-user setting wins; a null or empty value falls back to the
                // per-application setting.
                var name = Properties.Settings.Default.CurrentUserCulture;
                if (String.IsNullOrEmpty(name))
                {
                    name = Properties.Settings.Default.ApplicationCulture;
                }

                System.Globalization.CultureInfo culture = null;
                // When both settings are empty no culture is built and null is returned.
                if (!String.IsNullOrEmpty(name))
                {
                    try
                    {
                        // An unknown name makes the constructor throw; it is logged and null is
                        // returned, so the caller falls back to the OS locale.
                        culture = new System.Globalization.CultureInfo(name);
                    }
                    catch (System.Exception exception)
                    {
                        Log.ErrorFormat(exception, "The culture '{0}' is not supported, check the settings files and supply a valid culture.", name);
                    }
                }

                return culture;
            }
        }

        /// <summary>
        /// Gives the service up to three automatic start attempts, then hands over to the
        /// interactive prompt if it is still not running.
        /// </summary>
        private void CxServiceStatusValidation()
        {
            var status = CxApi.CxServiceStatus;
            Log.InfoFormat("Validating CxService, state is: {0}", status);

            var retryCount = 0;
            // Example: a stopped service gets a start request, a 9 s wait and a fresh status read;
            // after the third read that is not Running the loop ends with retryCount 3.
            while (status != System.ServiceProcess.ServiceControllerStatus.Running && retryCount < 3)
            {
                // Reads the live status instead of the cached one so a start already in progress
                // is not requested again.
                if (CxApi.CxServiceStatus != System.ServiceProcess.ServiceControllerStatus.StartPending)
                {
                    try
                    {
                        // A failed start is only logged; the wait and status check below still run
                        // and the loop may try again.
                        CxApi.StartCxService(6000);
                    }
                    catch (System.Exception exception)
                    {
                        Log.Warn("Could not start CxService, view service log for errors.", exception);
                    }
                }

                System.Threading.Thread.Sleep(9000);
                status = CxApi.CxServiceStatus;
                Log.InfoFormat("CxService state: {0}", status);

                ++retryCount;
            }

            // Reads the status again rather than trusting the loop variable, and prompts only when
            // the service is still not Running.
            if (CxApi.CxServiceStatus != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                this.InteractiveCxServiceStatusValidation();
            }
        }

        /// <summary>
        /// Asks the user in a loop until the service is Running or the user cancels. Yes tries to
        /// start the service, No only re-checks the status, Cancel ends the process.
        /// </summary>
        private void InteractiveCxServiceStatusValidation()
        {
            var status = CxApi.CxServiceStatus;
            var result = MessageBoxResult.OK;
            while (status != System.ServiceProcess.ServiceControllerStatus.Running && result != MessageBoxResult.Cancel)
            {

                // The three buttons map to retry with a start attempt, re-check only, and quit.
                result = MessageBox.Show(this,
                                         LocalizedResourceManager.GetTranslation("ServiceNotRunningMessageBox_Message"),
                                         LocalizedResourceManager.GetTranslation("ServiceNotRunningMessageBox_Title"),
                                         MessageBoxButton.YesNoCancel,
                                         MessageBoxImage.Warning);

                if (result == MessageBoxResult.Cancel)
                {
                    // self destruct after one second
                    System.Diagnostics.Process.GetCurrentProcess().WaitForExit(1000);
                    // Kill ends the process at once, so nothing later in startup runs and no
                    // settings are stored.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if (result == MessageBoxResult.Yes)
                {
                    status = CxApi.CxServiceStatus;
                    // StartPending and Running need no action this round; the status is just read
                    // again below.
                    switch (status)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.StartPending:
                        case System.ServiceProcess.ServiceControllerStatus.Running:
                            break;
                        default:
                            // Starting a Windows service needs administrator rights, so users
                            // without them only get a message and the loop asks again.
                            if (MiscUtils.IsUserAdmin())
                            {
                                try
                                {
                                    // A failed start is only logged; the loop keeps prompting
                                    // while the service is not Running.
                                    CxApi.StartCxService(5000);
                                }
                                catch (System.Exception exception)
                                {
                                    Log.Warn("Could not start CxService, view service log for errors.", exception);
                                }
                            }
                            else
                            {
                                MessageBox.Show(this,
                                                LocalizedResourceManager.GetTranslation("ServiceStartNeedAdminPrivileges_Message"),
                                                LocalizedResourceManager.GetTranslation("ServiceStartNeedAdminPrivileges_Title"),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning);
                            }

                            break;
                    }
                }

                // Every round, including a No answer, ends with a fresh status read that decides
                // whether the dialog is shown again.
                status = CxApi.CxServiceStatus;
                Log.InfoFormat("Retrying CxService validation, new state is: {0}", status);
            }
        }

        /// <summary>
        /// Runs on the worker thread started by the constructor. The licensing API is connected
        /// first, the handler is attached before the service API connects, and the setting list is
        /// passed to that connection.
        /// </summary>
        private void ConnectCxService()
        {
            ServiceConnectUtils.ConnectLicensingApi();
            CxApi.Instance.PropertyChanged += CxApiPropertyChanged;
            // The constructor catches any exception from this method, so a failure here only leads
            // to the real pages being shown without a connection.
            ServiceConnectUtils.ConnectCxApi(this.RefreshSettingsList);
        }

        private List<PowerBoardSetting> _refreshSettingsList;
        /// <summary>
        /// Built on first read and cached; it lists fourteen power-board settings, and
        /// ConnectCxService is its only reader.
        /// </summary>
        private IList<PowerBoardSetting> RefreshSettingsList
        {
            get
            {
                if (_refreshSettingsList == null)
                {
                    _refreshSettingsList = new List<PowerBoardSetting>(
                            new[]
                                {
                                    PowerBoardSetting.ExtBrightnessPercentageValue, 
                                    PowerBoardSetting.ExtBrightnessLimitationMode,
                                    PowerBoardSetting.ExtMicrophoneGainPercentageValue, 
                                    PowerBoardSetting.ExtSpeakerLoudnessPercentageValue,
                                    PowerBoardSetting.ExtSpeakerEnabledState,
                                    PowerBoardSetting.ExtEnviromentControlUnitEnabled,
                                    PowerBoardSetting.ExtMicrophoneEnabled,
                                    PowerBoardSetting.ExtSpeakerConnected,
                                    PowerBoardSetting.ExtUnitAttached,
                                    PowerBoardSetting.ExtStatusLightState,
                                    PowerBoardSetting.ExtEnspireSwitchApplication,
                                    PowerBoardSetting.ExtEnspireSwitchAverageEnergyConsumption,
                                    PowerBoardSetting.ExtEnspireSwitchEyeTrackingSetting,
                                    PowerBoardSetting.ExtEnspireSwitchAverageExternalInput});
                }

                return _refreshSettingsList;
            }
        }

        /// <summary>
        /// Each API is disconnected only when it reports a connection, so this is a no-op when
        /// connecting failed or never finished.
        /// </summary>
        private static void DisconnectCxService()
        {
            if (CxApi.Instance.IsConnected)
            {
                CxApi.Instance.Disconnect();
            }

            if (LicensingApi.Instance.IsConnected)
            {
                LicensingApi.Instance.Disconnect();
            }
        }
 
        /// <summary>
        /// Sets the title from ProductName and turns the embedded System.Drawing icon into a WPF
        /// image.
        /// </summary>
        private void InitWindow()
        {
            this.Title = ProductName;

            var icon = Properties.Resources.Icon;

            // Create a new bi-directional stream, write to, then read from it.
            var stream = new MemoryStream();
            // WPF cannot use a System.Drawing.Icon directly, so it is written as icon bytes into
            // memory first.
            icon.Save(stream);
            // Save leaves the position at the end of the data; BitmapFrame reads from the current
            // position, so the stream must be rewound.
            stream.Seek(0, SeekOrigin.Begin);

            // Read from this stream with WPF.
            this.Icon = BitmapFrame.Create(stream);
        }

        /// <summary>
        /// Runs on the dispatcher after the connection attempt and builds the real pages: eleven
        /// views and two separators, thirteen list items in all.
        /// </summary>
        private void InitPages()
        {
            Log.Info("Initializing pages...");

            var imageSourceConverter = new ImageSourceConverter();

            // Each view gets a localized title, an information text and a 64x64 icon loaded by
            // pack URI from the CSeriesHardwareOptions assembly. The order matches
            // InitLoadProgressPages so list indexes carry over, and it fixes the page numbers used
            // on the command line: Audio is page 0, Wireless page 7, Safety page 8 (list item 9),
            // Licenses page 9 and System Information page 10.
            this._presentationControls = new object[]
                                {
                                    new AudioView(
                                        (string)this.FindResource("Audio_Title"),
                                        (string)this.FindResource("Audio_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Audio"))),
                                    new BacklightView(
                                        (string)this.FindResource("Backlight_Title"),
                                        (string)this.FindResource("Backlight_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Backlight"))),
                                    new ButtonsView(
                                        (string)this.FindResource("Buttons_Title"),
                                        (string)this.FindResource("Buttons_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Button-A"))),
                                    new EnvironmentControlView(
                                        (string)this.FindResource("ECU_Title"),
                                        (string)this.FindResource("ECU_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Environmental-Control"))),
                                    new SwitchesView(
                                        (string)this.FindResource("Switches_Title"),
                                        (string)this.FindResource("Switches_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Switches"))),
                                    new DeviceModeView(
                                        (string)this.FindResource("DeviceMode_Title"),
                                        (string)this.FindResource("DeviceMode_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Temperature-Control"))),
                                    new TouchScreenView(
                                        (string)this.FindResource("TouchScreen_Title"),
                                        (string)this.FindResource("TouchScreen_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Touch-Screen"))),
                                    new WirelessSettingsView(
                                        (string)this.FindResource("Wireless_Title"),
                                        (string)this.FindResource("Wireless_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Wireless"))),
                                    new Separator(),
                                    new SafetyView(
                                        (string)this.FindResource("Safety_Title"),
                                        (string)this.FindResource("Safety_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Lock1"))),
                                    new Separator(),
                                    new LicensesView(
                                        (string)this.FindResource("License_Title"),
                                        (string)this.FindResource("License_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "Licenses"))),
                                    new SystemInformationView(
                                        (string)this.FindResource("SystemInformation_Title"),
                                        (string)this.FindResource("SystemInformation_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
                                            string.Format(
                                                @"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png",
                                                "System-Information")))

                                };

            // Read before ItemsSource is replaced, so the item the user picked on the loading
            // pages stays selected. It is a list index, not a page number, which works because
            // both arrays have the same layout.
            var defaultIndex = this._listBoxPages.SelectedIndex;
            this._listBoxPages.ItemsSource = this._presentationControls;

            // Selected startuppage from command line (starts at 0)
            this.SetStartupPage(defaultIndex, GetCommandLineStartupPageIndex(ParseCommandLineArgument()));
        }

        /// <summary>
        /// Sets the start up page.
        /// </summary>
        /// <param name="defaultIndex">Index of the default.</param>
        /// <param name="index">The index. If index i set to a value less than zero, the defaultIndex will be used to set the startup page. Otherwise the index
        /// is added to the number of current separators as they are not counted as pages. Maximum index is the number of hardware pages - 1.</param>
        internal void SetStartupPage(int defaultIndex, int index)
        {
            // A negative index means no command-line page: the default list index is used when it
            // is within the current items, and otherwise the selection is left as it is. A
            // non-negative index is a page number and is shifted past the separators before it;
            // for example page 8 becomes list item 9 and page 3 stays item 3.
            if (index < 0)
            {
                // Guards against -1, the list box value for no selection, and against an index
                // beyond the items.
                if (defaultIndex > -1 && defaultIndex < this._listBoxPages.Items.Count)
                {
                    this._listBoxPages.SelectedIndex = defaultIndex;
                }
            }
            else
            {
                // Selected startuppage from command line (starts at 0) but oldMethod sets SelectedIndex = Index
                //  SelectedIndex = index + separators
                this._listBoxPages.SelectedIndex = index + GetSeparatorCountForPage(index);
            }
        }

        /// <summary>
        /// Gets the number of separators for the hardware page specified by the page parameter.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private int GetSeparatorCountForPage(int pageIndex)
        {
            // Nr of separators on current page
            var separatorCounter = 0;
            // count actual pages and ignore separators
            for (int i = 0, j = 0; 
                 j < this._presentationControls.Length   // Ensure index is within array
                 && i <= pageIndex;                      // Ensure no separator is counted after the selected tab.
                 j++)
            {
                // Items that are not HwToolPresentationControl count as separators; each real page
                // moves the page counter i instead. The loop stops once page pageIndex has been
                // counted, so separators after it are left out. Example for page 8: items 0 to 7
                // are pages (i reaches 8), item 8 is a separator (count 1), item 9 is a page (i
                // becomes 9, loop ends), result 1.
                if (!(this._presentationControls[j] is HwToolPresentationControl))
                {
                    separatorCounter++;
                }
                else // not a separator
                {
                    i++;
                }
            }
            // For a page number past the last page the loop runs to the end of the array and
            // returns every separator, two with the current layout.
            return separatorCounter;
        }

        /// <summary>
        /// Builds placeholder pages with the same titles, texts and icons as the real views, so the
        /// window looks complete while the service connection is still pending.
        /// </summary>
        private void InitLoadProgressPages()
        {
            Log.Info("Loading...");

            var imageSourceConverter = new ImageSourceConverter();

            // Mirrors the order and separator positions of InitPages one for one; InitPages
            // depends on this when it reuses the selected list index.
            this._presentationControls = new object[]
                                {
                                    new LoadProgressPage(
                                        (string)this.FindResource("Audio_Title"), 
                                        (string)this.FindResource("Audio_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Audio"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("Backlight_Title"), 
                                        (string)this.FindResource("Backlight_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Backlight"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("Buttons_Title"), 
                                        (string)this.FindResource("Buttons_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Button-A"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("ECU_Title"), 
                                        (string)this.FindResource("ECU_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Environmental-Control"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("Switches_Title"), 
                                        (string)this.FindResource("Switches_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Switches"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("DeviceMode_Title"), 
                                        (string)this.FindResource("DeviceMode_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Temperature-Control"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("TouchScreen_Title"), 
                                        (string)this.FindResource("TouchScreen_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Touch-Screen"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("Wireless_Title"), 
                                        (string)this.FindResource("Wireless_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(
											string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Wireless"))),
                                    new Separator(),
                                    new LoadProgressPage(
                                        (string)this.FindResource("Safety_Title"), 
                                        (string)this.FindResource("Safety_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Lock1"))),
                                    new Separator(),
                                    new LoadProgressPage(
                                        (string)this.FindResource("License_Title"), 
                                        (string)this.FindResource("License_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "Licenses"))),
                                    new LoadProgressPage(
                                        (string)this.FindResource("SystemInformation_Title"), 
                                        (string)this.FindResource("SystemInformation_Information"),
                                        (ImageSource)imageSourceConverter.ConvertFrom(string.Format(@"pack://application:,,,/CSeriesHardwareOptions;component/Resources/{0}_64x64.png", "System-Information")))

                                };

            // The selection of item 0 that follows goes through the default path of
            // SetStartupPage, since the index passed is -1.
            this._listBoxPages.ItemsSource = this._presentationControls;

            // Always start on the Audio loading page on start-up
            this.SetStartupPage(0, -1);
        }

        /// <summary>
        /// Adjusts the window to fit the screen once it has been laid out.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            ScreenUtils.FitWindowToScreen(this);
        }

        /// <summary>
        /// Cancel closes with revertSettings true, so the page models are told to revert before
        /// settings are stored.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close(true);
        }

        /// <summary>
        /// OK closes with revertSettings false, keeping the changes made in the pages.
        /// </summary>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        /// <summary>
        /// Tells every real page model how to close, stores all settings through the service, then
        /// closes the window, which leads to OnClosing and the disconnect. Closing through the
        /// title bar skips this method, so models are not notified and nothing is stored.
        /// </summary>
        internal void Close(bool revertSettings)
        {
            // Close the settings page
            Log.Info("Closing application" + (revertSettings ? ", settings are reverted before storing." : "."));

            foreach (var presentationControl in this._presentationControls)
            {
                // Separators and other items that are not HwToolPresentationControl are skipped,
                // as are pages whose Model is null.
                if (presentationControl is HwToolPresentationControl)
                {
                    var presentationControlView = presentationControl as HwToolPresentationControl;
                    if (presentationControlView.Model != null)
                    {
                        // The revert flag is assigned before OnViewClosing is called on the same
                        // model.
                        presentationControlView.Model.RevertSettings = revertSettings;
                        presentationControlView.Model.OnViewClosing();
                    }
                }
            }
            try
            {
                // store all changes to file
                Log.Info("Storing settings.");
                // Runs after every model has been closed and before OnClosing disconnects, so
                // storing happens while the connection is still open.
                CxApi.Instance.StoreAllSettings();
            }
            catch (Exception exception)
            {
                // A failed store is only logged; the window still closes.
                Log.Error("Error in Close", exception);
            }

            // Window.Close raises OnClosing, which disconnects from the service.
            this.Close();
        }

        /// <summary>
        /// Runs for every close, including the title-bar button, so the service APIs are
        /// disconnected on every close path.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            try
            {
                // Disconnect errors are only logged so the window can still close.
                DisconnectCxService();
            }
            catch (Exception exception)
            {
                Log.Warn("Failed to disconnect CxService", exception);
            }
        }

        private static void CxApiPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the FirmwareVersion change is of interest; other property names are ignored.
            if (e.PropertyName == "FirmwareVersion")
            {
                Log.Info("Connected to server. Powerboard fimware version: " + CxApi.Instance.FirmwareVersion);
            }
        }

        /// <summary>
        /// Returns the text after the last space in the raw process command line. Examples: a
        /// trailing argument 8 gives "8", safetyPagePopup gives that word, and a command line
        /// ending in a space gives an empty string. With no space at all the result is empty.
        /// </summary>
        internal static string ParseCommandLineArgument()
        {
            var arg = string.Empty;
            // Uses Environment.CommandLine rather than the arguments passed to Main, so quoting is
            // not taken into account; any text after the last space counts.
            var lastSpaceIndex = System.Environment.CommandLine.LastIndexOf(" ");
            if (lastSpaceIndex > -1)
            {
                arg = System.Environment.CommandLine.Substring(lastSpaceIndex + 1, System.Environment.CommandLine.Length - lastSpaceIndex - 1);
            }

            return arg;
        }

        /// <summary>
        /// Maps the argument to a page number: the safety command, compared without regard to case,
        /// gives SafetyPageIndex (8); an integer string gives that number; null or any other text
        /// gives -1, meaning use the default page. Negative numbers also end up on the default path
        /// in SetStartupPage.
        /// </summary>
        internal static int GetCommandLineStartupPageIndex(string commandLine)
        {
            int result;
            if (commandLine != null
                && commandLine.ToLower() == SafetyStartupCommand.ToLower())
            {
                result = SafetyPageIndex;
            }
            else if (!Int32.TryParse(commandLine, out result))
            {
                // TryParse sets result to 0 on failure, which would select the Audio page; -1
                // instead leads SetStartupPage to use the default page.
                result = -1;
            }

            return result;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Used as the window title by InitWindow.
        /// </summary>
        public const string ProductName = "C-Series Hardware Options";

        // The command that will trigger a show of the safety settings page
        internal const string SafetyStartupCommand = "safetyPagePopup";

        // The default hardware page index shown for the Safety Settings Popup
        private const int SafetyPageIndex = 8;

        #endregion
    }
}
