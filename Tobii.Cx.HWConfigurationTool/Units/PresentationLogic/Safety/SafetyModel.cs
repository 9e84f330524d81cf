/*
 * Holds the safety page's four choices as local flags that the view edits freely: speaker
 * operation allowed, mounted mode allowed, show the page on startup, and keep changes for future
 * sessions. The constructor loads them from CxApi.Instance and MiscUtils and snapshots them as
 * revert values. SettingsChanged compares the flags with the snapshot, and every setter raises it
 * so a save control can follow. SaveSafetySettings pushes the flags to the device and MiscUtils
 * and takes a new snapshot, while OnViewClosing either saves or, with RevertSettings, restores the
 * snapshot locally. Device notifications for the two allow values overwrite both the flag and its
 * snapshot.
 */
using Tobii.Cx.Common;
using Tobii.Cx.Client;

using Tobii.Cx.HWConfigurationTool.Utils;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Safety
{
    public class SafetyModel : BaseModel
    {
        /// <summary>
        /// The device holds a number rather than a bool. Only exactly this number counts as
        /// allowed, and 0 is written to withdraw permission.
        /// </summary>
        internal const int MountedModeAllowValue = 281983;
        internal const int SpeakerOperationAllowValue = 378458;

        private bool _revertSpeakerOperationAllow;
        private bool _revertMountedModeAllow;
        private bool _revertShowSafetyPageOnStartup;
        private bool _revertSaveSettingsPermanent;

        private bool _speakerOperationAllow;
        private bool _mountedModeAllow;
        private bool _showSafetyPageOnStartup;
        private bool _saveSettingsPermanent;

        public SafetyModel()
        {
            // The flags must be loaded before SetRevertValues copies them. Otherwise the snapshot
            // would hold default false values and SettingsChanged would report changes nobody
            // made.
            RefreshShowSafetyPageOnStartup();

            SpeakerOperationAllow = CxApi.Instance.SpeakerOperationAllow == SpeakerOperationAllowValue;
            MountedModeAllow = CxApi.Instance.MountedModeAllow == MountedModeAllowValue;
            SetRevertValues();

            CxApi.Instance.PropertyChanged += CxApi_PropertyChanged;
        }

        private void SetRevertValues()
        {
            _revertShowSafetyPageOnStartup = ShowSafetyPageOnStartup;
            _revertMountedModeAllow = MountedModeAllow;
            _revertSpeakerOperationAllow = SpeakerOperationAllow;
            _revertSaveSettingsPermanent = SaveSettingsPermanent;
        }

        private void RefreshShowSafetyPageOnStartup()
        {
            ShowSafetyPageOnStartup = MiscUtils.SafetyShowPageOnStartup;
            SaveSettingsPermanent = MiscUtils.SafetySaveChangesForFutureSessions;
        }

        public bool SpeakerOperationAllow
        {
            get { return _speakerOperationAllow; }
            set
            {
                _speakerOperationAllow = value;
                // This and the other three setters raise only SettingsChanged, not their own name,
                // so a binding to the value alone is not told when code sets it.
                NotifyPropertyChanged("SettingsChanged");
            }
        }

        public bool MountedModeAllow
        {
            get { return _mountedModeAllow; }
            set
            {
                _mountedModeAllow = value;
                NotifyPropertyChanged("SettingsChanged");
            }
        }

        public bool ShowSafetyPageOnStartup
        {
            get { return _showSafetyPageOnStartup; }
            set
            {
                _showSafetyPageOnStartup = value;
                NotifyPropertyChanged("SettingsChanged");
            }
        }

        /// <summary>
        /// Reads and writes the same field inverted, and like the setters it raises no notification
        /// under its own name.
        /// </summary>
        public bool DoNotShowSafetyPageOnStartup
        {
            get { return !ShowSafetyPageOnStartup; }
            set { ShowSafetyPageOnStartup = !value; }
        }

        public bool SaveSettingsPermanent
        {
            get { return _saveSettingsPermanent; }
            set
            {
                _saveSettingsPermanent = value;
                NotifyPropertyChanged("SettingsChanged");
            }
        }

        /// <summary>
        /// True when any of the four flags differs from its snapshot. For example, ticking and then
        /// unticking a box gives false again.
        /// </summary>
        public bool SettingsChanged
        {
            get
            {
                return 
                    (_revertShowSafetyPageOnStartup != ShowSafetyPageOnStartup) ||
                    (_revertMountedModeAllow != MountedModeAllow) ||
                    (_revertSpeakerOperationAllow != SpeakerOperationAllow) ||
                    (_revertSaveSettingsPermanent != SaveSettingsPermanent);
            }
        }

        internal override void OnViewClosing()
        {
            // Reverting only resets the local flags. Nothing unsaved was ever written to the
            // device or MiscUtils.
            if (RevertSettings)
            {
                ShowSafetyPageOnStartup = _revertShowSafetyPageOnStartup;
                MountedModeAllow = _revertMountedModeAllow;
                SpeakerOperationAllow = _revertSpeakerOperationAllow;
                SaveSettingsPermanent = _revertSaveSettingsPermanent;
            }
            else
            {
                SaveSafetySettings();
            }
        }

        internal void SaveSafetySettings()
        {
            if (SettingsChanged)
            {
                // Both allow values are written whenever anything changed, even if only the
                // startup flag differs. Each bool becomes its allow constant or 0, and
                // SaveSettingsPermanent goes along as the second argument.
                CxApi.Instance.SetMountedModeAllow(MountedModeAllow ? MountedModeAllowValue : 0, SaveSettingsPermanent);
                CxApi.Instance.SetSpeakerOperationAllow(SpeakerOperationAllow ? SpeakerOperationAllowValue : 0, SaveSettingsPermanent);
                if (ShowSafetyPageOnStartup != _revertShowSafetyPageOnStartup)
                {
                    MiscUtils.SafetyShowPageOnStartup = ShowSafetyPageOnStartup;
                }
                if (SaveSettingsPermanent != _revertSaveSettingsPermanent)
                {
                    MiscUtils.SafetySaveChangesForFutureSessions = SaveSettingsPermanent;
                }

                // The new snapshot makes SettingsChanged false, and a later revert returns to what
                // was just saved.
                SetRevertValues();
            }
        }

        private void CxApi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MountedModeAllow")
            {
                // A device-side change overrides any unsaved local edit of the same flag.
                MountedModeAllow = CxApi.Instance.MountedModeAllow == MountedModeAllowValue;

                NotifyPropertyChanged(e.PropertyName);

                // Updating the snapshot takes this flag out of SettingsChanged. The setter above
                // already raised SettingsChanged against the old snapshot, so it is raised again.
                _revertMountedModeAllow = MountedModeAllow;

                NotifyPropertyChanged("SettingsChanged");
            }
            else if (e.PropertyName == "SpeakerOperationAllow")
            {
                SpeakerOperationAllow = CxApi.Instance.SpeakerOperationAllow == SpeakerOperationAllowValue;

                NotifyPropertyChanged(e.PropertyName);
            
                _revertSpeakerOperationAllow = SpeakerOperationAllow;
            
                NotifyPropertyChanged("SettingsChanged");
            }
        }
    }
}
