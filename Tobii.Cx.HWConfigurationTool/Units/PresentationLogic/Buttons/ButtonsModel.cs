/*
 * Presentation model for three hardware buttons, A, B and C, each with a Command held in a
 * ButtonSettings object loaded by Deserialize. Every command setter saves the settings at once
 * through Serialize. On success it raises change notifications for the command and for the
 * properties derived from it; on failure it puts the old command back and exposes the error
 * through SaveFileError. The constructor takes revert snapshots of the three commands, and
 * OnViewClosing writes them back when the base class's RevertSettings flag is set.
 */
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.Utils;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Buttons
{
    public class ButtonsModel : BaseModel
    {
        /// <summary>
        /// Holds all three commands. Every getter and setter here reads or writes through this
        /// object, and every save serializes the whole of it.
        /// </summary>
        private readonly ButtonSettings _settings;
        /// <summary>
        /// Revert snapshots taken once in the constructor, before any setter can run, so they hold
        /// the commands as loaded.
        /// </summary>
        private readonly Command _revertCommandAButton;
        private readonly Command _revertCommandBButton;
        private readonly Command _revertCommandCButton;
        /// <summary>
        /// Backing field for SaveFileError; it is updated after every save attempt.
        /// </summary>
        private bool _saveFileError;

        public ButtonsModel()
        {
            _settings = ButtonSettings.Deserialize();
            // Snapshots are made through MiscUtils.Clone at this point so that OnViewClosing can
            // restore the commands exactly as they were loaded.
            _revertCommandAButton = (Command)MiscUtils.Clone(_settings.AButtonCommand);
            _revertCommandBButton = (Command)MiscUtils.Clone(_settings.BButtonCommand);
            _revertCommandCButton = (Command)MiscUtils.Clone(_settings.CButtonCommand);
        }

        /// <summary>
        /// The getter returns null when there are no settings. The setter assigns the new command,
        /// saves, and then either raises notifications or rolls back.
        /// </summary>
        public Command AButtonCommand
        {
            get
            {
                return _settings == null ? null : _settings.AButtonCommand;
            }
            set
            {
                if (_settings != null)
                {
                    // The previous command is kept so that a failed save can put it back in
                    // memory.
                    var oldValue = _settings.AButtonCommand;
                    _settings.AButtonCommand = value;
                    // Serialize returns true on success, so the result is inverted into
                    // SaveFileError. That property raises its own notification whether the save
                    // succeeded or failed.
                    SaveFileError = !_settings.Serialize();
                    if (!SaveFileError)
                    {
                        // Description, Exists and PlaySound are all derived from this command, so
                        // each one is notified. None of these notifications are raised when the
                        // save fails.
                        NotifyPropertyChanged("AButtonCommand");
                        NotifyPropertyChanged("AButtonCommandDescription");
                        NotifyPropertyChanged("AButtonCommandExists");
                        NotifyPropertyChanged("AButtonCommandPlaySound");
                    }
                    else
                    {
                        _settings.AButtonCommand = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Same save, notify or roll back flow as AButtonCommand, applied to the B button.
        /// </summary>
        public Command BButtonCommand
        {
            get
            {
                return _settings == null ? null : _settings.BButtonCommand;
            }
            set
            {
                if (_settings != null)
                {
                    var oldValue = _settings.BButtonCommand;
                    _settings.BButtonCommand = value;
                    SaveFileError = !_settings.Serialize();
                    if (!SaveFileError)
                    {
                        NotifyPropertyChanged("BButtonCommand");
                        NotifyPropertyChanged("BButtonCommandDescription");
                        NotifyPropertyChanged("BButtonCommandExists");
                        NotifyPropertyChanged("BButtonCommandPlaySound");
                    }
                    else
                    {
                        _settings.BButtonCommand = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Same save, notify or roll back flow as AButtonCommand, applied to the C button.
        /// </summary>
        public Command CButtonCommand
        {
            get
            {
                return _settings == null ? null : _settings.CButtonCommand;
            }
            set
            {
                if (_settings != null)
                {
                    var oldValue = _settings.CButtonCommand;
                    _settings.CButtonCommand = value;
                    SaveFileError = !_settings.Serialize();
                    if (!SaveFileError)
                    {
                        NotifyPropertyChanged("CButtonCommand");
                        NotifyPropertyChanged("CButtonCommandDescription");
                        NotifyPropertyChanged("CButtonCommandExists");
                        NotifyPropertyChanged("CButtonCommandPlaySound");
                    }
                    else
                    {
                        _settings.CButtonCommand = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// The setter raises a notification even when the value does not change. Because it is
        /// written after every save, a successful save clears an earlier error.
        /// </summary>
        public bool SaveFileError
        {
            get
            {
                return _saveFileError;
            }
            set
            {
                _saveFileError = value;
                NotifyPropertyChanged("SaveFileError");
            }
        }

        /// <summary>
        /// Falls back to Command.NoCommandText when there are no settings or no command is
        /// assigned; otherwise it returns the command's own Description.
        /// </summary>
        public string AButtonCommandDescription
        {
            get
            {
                var itemDescription = Command.NoCommandText;

                if (_settings != null)
                {
                    var command = _settings.AButtonCommand;

                    if (command != null)
                    {
                        itemDescription = command.Description;
                    }
                }

                return itemDescription;
            }
        }

        public string BButtonCommandDescription
        {
            get
            {
                var itemDescription = Command.NoCommandText;

                if (_settings != null)
                {
                    var command = _settings.BButtonCommand;

                    if (command != null)
                    {
                        itemDescription = command.Description;
                    }
                }

                return itemDescription;
            }
        }

        public string CButtonCommandDescription
        {
            get
            {
                var itemDescription = Command.NoCommandText;

                if (_settings != null)
                {
                    var command = _settings.CButtonCommand;

                    if (command != null)
                    {
                        itemDescription = command.Description;
                    }
                }

                return itemDescription;
            }
        }

        /// <summary>
        /// Reads false when no command is assigned. The setter changes the flag on the command
        /// object itself and then saves; the flag stays changed in memory whatever the save result
        /// is, and only SaveFileError is notified.
        /// </summary>
        public bool AButtonCommandPlaySound
        {
            get
            {
                if (AButtonCommand == null)
                {
                    return false;
                }
                return AButtonCommand.PlaySound;
            }
            set
            {
                if (AButtonCommand != null)
                {
                    AButtonCommand.PlaySound = value;
                    SaveFileError = !_settings.Serialize();
                }
            }
        }
        
        /// <summary>
        /// Same behaviour as AButtonCommandPlaySound, applied to the B button's command.
        /// </summary>
        public bool BButtonCommandPlaySound
        {
            get
            {
                if (BButtonCommand == null)
                {
                    return false;
                }
                return BButtonCommand.PlaySound;
            }
            set
            {
                if (BButtonCommand != null)
                {
                    BButtonCommand.PlaySound = value;
                    SaveFileError = !_settings.Serialize();
                }
            }
        }

        public bool CButtonCommandPlaySound
        {
            get
            {
                if (CButtonCommand == null)
                {
                    return false;
                }
                return CButtonCommand.PlaySound;
            }
            set
            {
                if (CButtonCommand != null)
                {
                    CButtonCommand.PlaySound = value;
                    SaveFileError = !_settings.Serialize();
                }
            }
        }

        /// <summary>
        /// True when a command is assigned. The command setter notifies this property, so bound
        /// views refresh it.
        /// </summary>
        public bool AButtonCommandExists
        {
            get
            {
                return AButtonCommand != null;
            }
        }

        public bool BButtonCommandExists
        {
            get
            {
                return BButtonCommand != null;
            }
        }

        public bool CButtonCommandExists
        {
            get
            {
                return CButtonCommand != null;
            }
        }

        /// <summary>
        /// When RevertSettings is set, all three snapshots are written back and saved once. This
        /// undoes command changes that were already saved during the session.
        /// </summary>
        internal override void OnViewClosing()
        {
            if (RevertSettings)
            {
                _settings.AButtonCommand = _revertCommandAButton;
                _settings.BButtonCommand = _revertCommandBButton;
                _settings.CButtonCommand = _revertCommandCButton;

                _settings.Serialize();
            }
        }
    }
}
