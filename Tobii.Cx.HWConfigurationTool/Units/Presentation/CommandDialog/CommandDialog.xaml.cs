/*
 * A WPF dialog that lets the user pick one button command and turns that choice into a Command
 * object, or loads an existing command back into the controls. Each command maps to a pair of
 * radio buttons: a category and an option within it. SelectedCommand reads and writes those pairs
 * along with the combo boxes, text boxes and recent-applications list that supply its arguments.
 * The dialog is its own DataContext and raises PropertyChanged so XAML bindings refresh. It
 * listens to the shared CxApi instance from construction until Closed, and re-announces
 * UnitHasRadioModules when the unit's serial number changes.
 */
namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.CommandDialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using Tobii.Cx.Client;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.TouchScreen;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume;
    using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless;
    using Tobii.Cx.HWConfigurationTool.Units.Presentation;
    using Tobii.Cx.HWConfigurationTool.Utils;
    using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;

    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    /// Interaction logic for CommandDialog.xaml
    /// </summary>
    public partial class CommandDialog : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Stays null until the RecentApplications setter runs; the browse handler does nothing
        /// while it is null.
        /// </summary>
        private ObservableCollection<RunApplicationCommand> _recentApplications;

        #endregion

        #region Constructors and Destructors

        public CommandDialog(string title)
        {
            // Must run before InitTexts, which writes to the named labels created here.
            InitializeComponent();
            Title = title;
            InitTexts();
            // Bindings in the XAML resolve against this dialog's own properties, such as
            // Keystrokes, RecentApplications and UnitHasRadioModules.
            DataContext = this;
            Loaded += CommandDialogLoaded;
            CxApi.Instance.PropertyChanged += CxApiPropertyChanged;
            // Removes the handler from the long-lived singleton, which would otherwise keep the
            // closed window referenced and keep calling into it.
            Closed += (sender, e) => CxApi.Instance.PropertyChanged -= CxApiPropertyChanged;
        }

        #endregion

        #region Events

        /// <summary>Event raised when a property has been changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Counts the list box items rather than the backing collection; only the
        /// RecentApplications setter raises a change notification for this property.
        /// </summary>
        public bool RecentApplicationListHasItem
        {
            get
            {
                return _listBoxRecentApplications.Items.Count > 0;
            }

        }

        /// <summary>
        /// TecSDKAvailable and TecSDKNotAvailable are complementary reads of the same installed
        /// flag.
        /// </summary>
        public bool TecSDKAvailable 
        {
            get { return TecSdkHelper.IsSdkInstalled; }
        }

        public bool TecSDKNotAvailable
        {
            get { return !TecSdkHelper.IsSdkInstalled; }
        }

        /// <summary>
        /// Pass-through list that the keystroke combo box can bind to; MouseClicks plays the same
        /// role for the mouse-click combo box.
        /// </summary>
        public List<Keystroke> Keystrokes
        {
            get { return Keystroke.AllKeystrokes; }
        }

        public List<MouseClick> MouseClicks
        {
            get { return MouseClick.AllMouseClicks; }
        }

        public ObservableCollection<RunApplicationCommand> RecentApplications
        {
            get
            {
                return _recentApplications;
            }
            set
            {
                // Copies the incoming items into a new collection, so the browse handler's Insert
                // and RemoveAt calls change the dialog's collection and not the caller's. A null
                // value gives an empty collection rather than null.
                _recentApplications = new ObservableCollection<RunApplicationCommand>();
                if (value != null)
                {
                    foreach (RunApplicationCommand application in value)
                    {
                        _recentApplications.Add(application);
                    }
                }
                NotifyPropertyChanged("RecentApplications");
                NotifyPropertyChanged("RecentApplicationListHasItem");
            }
        }

        /// <summary>
        /// Defaults to 0; in that case the browse handler trims the list back to empty, removing
        /// even the file just inserted (Count 1 &gt; 0).
        /// </summary>
        public int MaxNumberRecentApplications { get; set; }

        public Command SelectedCommand
        {
            get
            {
                // Checks each category and option pair in order, and the first match wins. The
                // result is null when "no command" is checked, or when the chosen option lacks its
                // argument, such as no selected application or no selected keystroke.
                Command selectedCommand = null;
                if (_radioButtonApplications.IsChecked == true)
                {
                    if (_listBoxRecentApplications.SelectedItem != null)
                    {
                        RunApplicationCommand runApplicationCommand = (RunApplicationCommand)_listBoxRecentApplications.SelectedItem;
                        // Builds a new command from the selected item's path and the current
                        // arguments box, so edited arguments take effect while the list item
                        // itself keeps its old arguments.
                        selectedCommand = new RunApplicationCommand(runApplicationCommand.ApplicationPath, _textBoxApplicationArguments.Text);
                    }
                }
                else if (_radioButtonBacklight.IsChecked == true && _radioButtonBacklightDarker.IsChecked == true)
                {
                    selectedCommand = new DecreaseBacklightCommand();
                }
                else if (_radioButtonBacklight.IsChecked == true && _radioButtonBacklightBrighter.IsChecked == true)
                {
                    selectedCommand = new IncreaseBacklightCommand();
                }
                else if (_radioButtonEyeTracking.IsChecked == true && _radioButtonEyeTrackingDoCalibration.IsChecked == true)
                {
                    selectedCommand = new DoCalibrationCommand();
                }
                else if (_radioButtonEyeTracking.IsChecked == true && _radioButtonEyeTrackingShowHideTrackStatus.IsChecked == true)
                {
                    selectedCommand = new ToggleTrackStatusCommand();
                }
                else if (_radioButtonEyeTracking.IsChecked == true && _radioButtonEyeTrackingTogglePause.IsChecked == true)
                {
                    selectedCommand = new TogglePauseCommand();
                }
                else if (_radioButtonWireless.IsChecked == true && _radioButtonWirelessToggleRadioConnections.IsChecked == true)
                {
                    selectedCommand = new ToggleFlightModeCommand();
                }
                else if (_radioButtonWireless.IsChecked == true && _radioButtonWirelessToggleWLan.IsChecked == true)
                {
                    selectedCommand = new ToggleWLanCommand();
                }
                else if (_radioButtonWireless.IsChecked == true && _radioButtonWirelessToggleBluetooth.IsChecked == true)
                {
                    selectedCommand = new ToggleBluetoothCommand();
                }
                else if (_radioButtonWireless.IsChecked == true && _radioButtonWirelessToggleGsm.IsChecked == true)
                {
                    selectedCommand = new ToggleGSMCommand();
                }
                else if (_radioButtonVolume.IsChecked == true && _radioButtonVolumeLower.IsChecked == true)
                {
                    selectedCommand = new DecreaseVolumeCommand();
                }
                else if (_radioButtonVolume.IsChecked == true && _radioButtonVolumeHigher.IsChecked == true)
                {
                    selectedCommand = new IncreaseVolumeCommand();
                }
                else if (_radioButtonVolume.IsChecked == true && _radioButtonVolumeMute.IsChecked == true)
                {
                    selectedCommand = new ToggleMuteCommand();
                }
                else if (_radioButtonInput.IsChecked == true && _radioButtonInputKeystroke.IsChecked == true)
                {
                    if (_comboBoxInputKeystroke.SelectedItem is Keystroke)
                    {
                        selectedCommand = new SendKeystrokeCommand((Keystroke) _comboBoxInputKeystroke.SelectedItem);
                    }
                }
                else if (_radioButtonInput.IsChecked == true && _radioButtonInputMouseClick.IsChecked == true)
                {
                    if (_comboBoxInputMouseClick.SelectedItem is MouseClick)
                    {
                        selectedCommand = new SendMouseClickCommand((MouseClick) _comboBoxInputMouseClick.SelectedItem);
                    }
                }
                else if (_radioButtonInput.IsChecked == true && _radioButtonInputText.IsChecked == true)
                {
                    // Created even when the text box is empty.
                    selectedCommand = new SendText(_textBoxInputText.Text);
                } 
                else if (_radioButtonTouchScreen.IsChecked == true && _radioButtonTouchScreenToggleEnabled.IsChecked == true)
                {
                    selectedCommand = new ToggleTouchScreenEnabledCommand();
                }

                return selectedCommand;
            }
            set
            {
                // Unrecognised command types fall through every branch and leave the radio buttons
                // as they were.
                if (value == null)
                {
                    _radioButtonNoCommand.IsChecked = true;
                }
                else if (value is RunApplicationCommand)
                {
                    _radioButtonApplications.IsChecked = true;
                    // The list box can only select an item that its list holds, so
                    // RecentApplications needs to be set before this setter is used.
                    _listBoxRecentApplications.SelectedItem = value;
                }
                else if (value is DecreaseBacklightCommand)
                {
                    _radioButtonBacklight.IsChecked = true;
                    _radioButtonBacklightDarker.IsChecked = true;
                }
                else if (value is IncreaseBacklightCommand)
                {
                    _radioButtonBacklight.IsChecked = true;
                    _radioButtonBacklightBrighter.IsChecked = true;
                }
                else if (value is DoCalibrationCommand)
                {
                    _radioButtonEyeTracking.IsChecked = true;
                    _radioButtonEyeTrackingDoCalibration.IsChecked = true;
                }
                else if (value is ToggleTrackStatusCommand)
                {
                    _radioButtonEyeTracking.IsChecked = true;
                    _radioButtonEyeTrackingShowHideTrackStatus.IsChecked = true;
                }
                else if (value is TogglePauseCommand)
                {
                    _radioButtonEyeTracking.IsChecked = true;
                    _radioButtonEyeTrackingTogglePause.IsChecked = true;
                }
                else if (value is ToggleFlightModeCommand)
                {
                    _radioButtonWireless.IsChecked = true;
                    _radioButtonWirelessToggleRadioConnections.IsChecked = true;
                }
                else if (value is ToggleWLanCommand)
                {
                    _radioButtonWireless.IsChecked = true;
                    _radioButtonWirelessToggleWLan.IsChecked = true;
                }
                else if (value is ToggleBluetoothCommand)
                {
                    _radioButtonWireless.IsChecked = true;
                    _radioButtonWirelessToggleBluetooth.IsChecked = true;
                }
                else if (value is ToggleGSMCommand)
                {
                    _radioButtonWireless.IsChecked = true;
                    _radioButtonWirelessToggleGsm.IsChecked = true;
                }
                else if (value is DecreaseVolumeCommand)
                {
                    _radioButtonVolume.IsChecked = true;
                    _radioButtonVolumeLower.IsChecked = true;
                }
                else if (value is IncreaseVolumeCommand)
                {
                    _radioButtonVolume.IsChecked = true;
                    _radioButtonVolumeHigher.IsChecked = true;
                }
                else if (value is ToggleMuteCommand)
                {
                    _radioButtonVolume.IsChecked = true;
                    _radioButtonVolumeMute.IsChecked = true;
                }
                else if (value is SendKeystrokeCommand)
                {
                    _radioButtonInput.IsChecked = true;
                    _radioButtonInputKeystroke.IsChecked = true;
                    // Selection goes through the combo box's SelectedValuePath, matching an entry
                    // in Keystrokes by key rather than by the command's own Keystroke instance.
                    // The SelectionChanged handler that fires here only re-checks radios that are
                    // already checked.
                    _comboBoxInputKeystroke.SelectedValue = ((SendKeystrokeCommand)value).Keystroke.Key;
                }
                else if (value is SendMouseClickCommand)
                {
                    _radioButtonInput.IsChecked = true;
                    _radioButtonInputMouseClick.IsChecked = true;
                    // Matches by mouse button, in the same way as the keystroke case.
                    _comboBoxInputMouseClick.SelectedValue = ((SendMouseClickCommand)value).MouseClick.MouseButton;
                }
                else if (value is SendText)
                {
                    _radioButtonInput.IsChecked = true;
                    _radioButtonInputText.IsChecked = true;
                    // Setting the text fires TextBoxInputTextTextChanged, which checks the same
                    // two radio buttons again.
                    _textBoxInputText.Text = ((SendText)value).Text;
                }
                else if (value is ToggleTouchScreenEnabledCommand)
                {
                    _radioButtonTouchScreen.IsChecked = true;
                    _radioButtonTouchScreenToggleEnabled.IsChecked = true;
                }
            }
        }

        #endregion

        #region Methods

        private void ButtonApplicationBrowseClick(object sender, RoutedEventArgs e)
        {
            // Browsing only works after the caller has supplied a recent-applications collection.
            if(RecentApplications != null)
            {
                var fileDialog = new OpenFileDialog()
                    {
                        Multiselect = false,
                        DereferenceLinks = false,
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                    };
                if (fileDialog.ShowDialog(this) == true)
                {
                    var selectedApplication = new RunApplicationCommand(fileDialog.FileName, String.Empty);
                    // Uses RunApplicationCommand equality. A file already in the list is neither
                    // moved nor selected.
                    if (!RecentApplications.Contains(selectedApplication))
                    {
                        //Add the file to the top of the list.
                        RecentApplications.Insert(0, selectedApplication);
                        // Selecting the new item fires ListBoxRecentApplicationsSelectionChanged,
                        // which clears the arguments box to the new item's empty arguments.
                        _listBoxRecentApplications.SelectedItem = selectedApplication;
                    }

                    //If the list is larger than MaxNumberRecentApplications, remove items from the end of the list.
                    while (RecentApplications.Count > MaxNumberRecentApplications)
                    {
                        // Drops the oldest entries from the end. For example, with a maximum of 5
                        // and 6 items after the insert, one item is removed.
                        RecentApplications.RemoveAt(RecentApplications.Count - 1);
                    }
                }
            }

        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel reports false to the ShowDialog caller, so any selection made in the dialog
            // is ignored.
            DialogResult = false;
            Close();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // OK reports true, telling the ShowDialog caller to read SelectedCommand.
            DialogResult = true;
            Close();
        }

        private void CommandDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, when the window's size is known, so the window can be fitted to the
            // screen.
            ScreenUtils.FitWindowToScreen(this);
        }

        private void ComboBoxInputKeystrokeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a keystroke also selects its category and option, so the getter returns a
            // keystroke command without the user clicking those radios.
            _radioButtonInput.IsChecked = true;
            _radioButtonInputKeystroke.IsChecked = true;
        }

        private void ComboBoxInputMouseClickSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a mouse click does the same for the mouse-click option.
            _radioButtonInput.IsChecked = true;
            _radioButtonInputMouseClick.IsChecked = true;
        }

        private void InitTexts()
        {
            // Loads the localized resources into this window only when the browse-label key is
            // missing, so existing resources are not reloaded.
            if (!Resources.Contains("CommandPopup_StartApplicationBrowseForApplication"))
            {
                HWConfigurationToolWindow.LoadLocalizedResources(Resources);
            }
            // Both labels get their translated text through TextUtils.FormatBoldString.
            _labelStartApplicationBrowseForApplication.Content = TextUtils.FormatBoldString(Utils.LocalizedResources.LocalizedResourceManager.GetTranslation("CommandPopup_StartApplicationBrowseForApplication"), true);
            _labelStartApplicationBrowseForApplicationNoList.Content = TextUtils.FormatBoldString(Utils.LocalizedResources.LocalizedResourceManager.GetTranslation("CommandPopup_StartApplicationBrowseForApplicationNoList"), true);
        }
      

        private void ListBoxRecentApplicationsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts empty, so a cleared selection or a non-application item also clears the
            // arguments box.
            string arguments = string.Empty;

            if(_listBoxRecentApplications.SelectedItem != null)
            {
                if (_listBoxRecentApplications.SelectedItem is RunApplicationCommand)
                {
                    // Shows the stored arguments of the chosen entry, which the user can edit
                    // before pressing OK.
                    arguments = ((RunApplicationCommand) _listBoxRecentApplications.SelectedItem).Arguments;
                }
            }

            _textBoxApplicationArguments.Text = arguments ;
        }

       

        private void TextBoxInputTextTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing text selects the Input category and its text option.
            _radioButtonInput.IsChecked = true;
            _radioButtonInputText.IsChecked = true;
        }

        private void CxApiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A serial number change means a different unit, so bindings to UnitHasRadioModules
            // are told to read it again.
            if (e.PropertyName == "SerialNumber")
            {
                NotifyPropertyChanged("UnitHasRadioModules");
            }

        }

        //// Create the OnPropertyChanged method to raise the event

        /// <summary>Notifies the property changed.</summary>
        /// <param name="propertyName">Name of the property.</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed, so the event is raised only
            // when a handler exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion                            

        /// <summary>
        /// Has no backing field; each read negates the current CxApi flag, so its value follows
        /// whichever unit CxApi reports.
        /// </summary>
        public bool UnitHasRadioModules
        {
            get
            {
                return !CxApi.Instance.UnitHasNoRadioModules;
            }
        }
    }
}
