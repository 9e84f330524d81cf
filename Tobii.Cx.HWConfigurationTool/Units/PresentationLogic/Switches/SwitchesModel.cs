/*
 * Presentation model for two switches. Each switch has a Command kept in SwitchSettings, and the
 * command setters save, notify or roll back the same way as the button model does. There are also
 * four power-up and power-down flags, which live on CxApi.Instance rather than in the settings
 * file. Before the first power edit, the model records CxApi's PowerSwitchRouting value. It also
 * forwards CxApi's change notifications for the four flags. When RevertSettings is set,
 * OnViewClosing restores that routing value and the two command snapshots.
 */
using System.ComponentModel;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.Utils;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Switches
{
    public class SwitchesModel : BaseModel
    {
        private readonly SwitchSettings _settings;
        private readonly Command _revertCommandSwitch1;
        private readonly Command _revertCommandSwitch2;
        private bool _saveFileError;
        /// <summary>
        /// Holds the PowerSwitchRouting enum value cast to int. -1 means no power flag has been
        /// edited yet, and a restore happens only when the value is above -1.
        /// </summary>
        private int _revertPowerSettings = -1;

        public SwitchesModel()
        {
            _settings = SwitchSettings.Deserialize();
            // Forwards CxApi's notifications for the power flags through Instance_PropertyChanged,
            // so the view also updates when those values change elsewhere.
            CxApi.Instance.PropertyChanged += Instance_PropertyChanged;
            // Command snapshots are taken before any edit, just as in the button model.
            _revertCommandSwitch1 = (Command)MiscUtils.Clone(_settings.Switch1Command);
            _revertCommandSwitch2 = (Command)MiscUtils.Clone(_settings.Switch2Command);
        }

        /// <summary>
        /// The setter saves immediately; on success it notifies the derived properties, and on
        /// failure it puts the previous command back.
        /// </summary>
        public Command Switch1Command
        {
            get
            {
                return _settings == null ? null : _settings.Switch1Command;
            }
            set
            {
                if (_settings != null)
                {
                    var oldValue = _settings.Switch1Command;
                    _settings.Switch1Command = value;
                    SaveFileError = !_settings.Serialize();
                    if (!SaveFileError)
                    {
                        NotifyPropertyChanged("Switch1Command");
                        NotifyPropertyChanged("Switch1CommandDescription");
                        NotifyPropertyChanged("Switch1CommandExists");
                        NotifyPropertyChanged("Switch1CommandPlaySound");
                    }
                    else
                    {
                        _settings.Switch1Command = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Switch1Command, applied to the second switch.
        /// </summary>
        public Command Switch2Command
        {
            get
            {
                return _settings == null ? null : _settings.Switch2Command;
            }
            set
            {
                if (_settings != null)
                {
                    var oldValue = _settings.Switch2Command;
                    _settings.Switch2Command = value;
                    SaveFileError = !_settings.Serialize();
                    if (!SaveFileError)
                    {
                        NotifyPropertyChanged("Switch2Command");
                        NotifyPropertyChanged("Switch2CommandDescription");
                        NotifyPropertyChanged("Switch2CommandExists");
                        NotifyPropertyChanged("Switch2CommandPlaySound");
                    }
                    else
                    {
                        _settings.Switch2Command = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, so each save attempt refreshes the error
        /// display.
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
        /// Returns Command.NoCommandText when no command is assigned.
        /// </summary>
        public string Switch1CommandDescription
        {
            get
            {
                var itemDescription = Command.NoCommandText;

                if (_settings != null)
                {
                    var command = _settings.Switch1Command;

                    if (command != null)
                    {
                        itemDescription = command.Description;
                    }
                }

                return itemDescription;
            }
        }

        public string Switch2CommandDescription
        {
            get
            {
                var itemDescription = Command.NoCommandText;

                if (_settings != null)
                {
                    var command = _settings.Switch2Command;

                    if (command != null)
                    {
                        itemDescription = command.Description;
                    }
                }

                return itemDescription;
            }
        }

        /// <summary>
        /// The setter changes the command's flag in place and then saves. SaveFileError reports the
        /// result, but the flag is not rolled back.
        /// </summary>
        public bool Switch1CommandPlaySound
        {
            get
            {
                if (Switch1Command == null)
                {
                    return false;
                }
                return Switch1Command.PlaySound;
            }
            set
            {
                if (Switch1Command != null)
                {
                    Switch1Command.PlaySound = value;
                    SaveFileError = !_settings.Serialize();
                }
            }
        }
        
        public bool Switch2CommandPlaySound
        {
            get
            {
                if (Switch2Command == null)
                {
                    return false;
                }
                return Switch2Command.PlaySound;
            }
            set
            {
                if (Switch2Command != null)
                {
                    Switch2Command.PlaySound = value;
                    SaveFileError = !_settings.Serialize();
                }
            }
        }

        public bool Switch1CommandExists
        {
            get
            {
                return Switch1Command != null;
            }
        }
        
        public bool Switch2CommandExists
        {
            get
            {
                return Switch2Command != null;
            }
        }

        /// <summary>
        /// Only the first call records a value. For example, if the routing is R and
        /// PowerUpOnSwitch1 is then toggled twice, the stored value stays R, so the revert goes
        /// back to the state from before the first edit.
        /// </summary>
        private void StoreRevertPowerSettingsValue()
        {
            if (_revertPowerSettings == -1)
            {
                _revertPowerSettings = (int)CxApi.Instance.PowerSwitchRouting;
            }
        }

        /// <summary>
        /// Reads live from CxApi. The setter records the routing snapshot before writing, so the
        /// snapshot always holds the value from before the change.
        /// </summary>
        public bool PowerUpOnSwitch1
        {
            get
            {
                return CxApi.Instance.PowerUpOnSwitch1;
            }
            set
            {
                StoreRevertPowerSettingsValue();
                CxApi.Instance.PowerUpOnSwitch1 = value;
            }
        }
        
        public bool PowerUpOnSwitch2
        {
            get
            {
                return CxApi.Instance.PowerUpOnSwitch2;
            }
            set
            {
                StoreRevertPowerSettingsValue();
                CxApi.Instance.PowerUpOnSwitch2 = value;
            }
        }

        public bool PowerDownOnSwitch1
        {
            get
            {
                return CxApi.Instance.PowerDownOnSwitch1;
            }
            set
            {
                StoreRevertPowerSettingsValue();
                CxApi.Instance.PowerDownOnSwitch1 = value;
            }
        }

        public bool PowerDownOnSwitch2
        {
            get
            {
                return CxApi.Instance.PowerDownOnSwitch2;
            }
            set
            {
                StoreRevertPowerSettingsValue();
                CxApi.Instance.PowerDownOnSwitch2 = value;
            }
        }

        /// <summary>
        /// Only these four names are passed on. The name is forwarded unchanged because this
        /// model's properties have the same names.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PowerUpOnSwitch1" ||
                e.PropertyName == "PowerUpOnSwitch2" ||
                e.PropertyName == "PowerDownOnSwitch1" ||
                e.PropertyName == "PowerDownOnSwitch2")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// PowerSwitchRouting is restored only if a power flag was edited. The two commands are
        /// written back and saved whether or not they changed.
        /// </summary>
        internal override void OnViewClosing()
        {
            if (RevertSettings)
            {
                if (_revertPowerSettings > -1)
                {
                    CxApi.Instance.PowerSwitchRouting = (PowerSwitchRouting)_revertPowerSettings;
                }

                _settings.Switch1Command = _revertCommandSwitch1;
                _settings.Switch2Command = _revertCommandSwitch2;

                _settings.Serialize();
            }
        }
    }
}
