/*
 * Abstract base for every button action. Execute checks the session, logs the Description, runs
 * the subclass's ExecuteCommand and then may play an activation sound. Subclasses supply the
 * action and a localized Description. HWCommand and EyeTrackingCommand add a further layer, each
 * with its own abstract step. The XmlInclude list lets XmlSerializer write and read any listed
 * subclass through a Command-typed member. GetTranslation is static so helper classes such as
 * Keystroke and MouseClick can use the same localization lookup.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;


namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands
{
    // A subclass missing from this XmlInclude list cannot be serialized through a Command
    // reference, because XmlSerializer rejects derived types it was not told about.
    [Serializable]
    [XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input.SendKeystrokeCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume.ToggleMuteCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications.RunApplicationCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input.SendMouseClickCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input.SendText))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.TouchScreen.ToggleTouchScreenEnabledCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight.IncreaseBacklightCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight.DecreaseBacklightCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking.EyeTrackingCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking.DoCalibrationCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking.ToggleTrackStatusCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.HWCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking.TogglePauseCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless.ToggleBluetoothCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless.ToggleWLanCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless.ToggleFlightModeCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless.ToggleGSMCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless.ToggleIRCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume.DecreaseVolumeCommand))]
	[XmlInclude(typeof(Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume.IncreaseVolumeCommand))]
	public abstract class Command
    {
        /// <summary>
        /// Subclasses implement this method to specify what should be done
        /// </summary>
        public abstract void ExecuteCommand();

        /// <summary>
        /// Executes the command. Effectively calls ExecuteCommand in addition to some screening.
        /// </summary>
        public void Execute()
        {
            // When this process is not in the active console session, the call does nothing at
            // all: no log entry, no action and no sound.
            if (IsActiveSession)
            {
                Log.InfoFormat("Executing command: {0}", Description);
                ExecuteCommand();
                // The sound comes after the action, so if ExecuteCommand throws, no sound plays
                // and the exception reaches the caller.
                PlayActivateSound();
            }
        }

        /// <summary>
        /// Description of the command to be used in UI representation
        /// </summary>
        public abstract string Description { get; }

        protected void PlayActivateSound()
        {
            if (PlaySound)
            {
                Utils.Sound.ActivateSound.Play();
            }
        }

        // An auto-property that defaults to false, so sound is opt-in for each command instance;
        // because it is public, XmlSerializer also writes and reads it.
        public bool PlaySound { get; set; }

        public static string GetTranslation(string key)
        {
            return LocalizedResourceManager.GetTranslation(key);
        }

        public static string NoCommandText
        {
            get { return GetTranslation("Command_NoCommandSelectedText"); }
        }

        protected bool IsActiveSession
        {
            // Compares the Windows active console session id with this process's session id; a
            // process in session 2 while the console is on session 1 gets false.
            get { return (Kernel32.WTSGetActiveConsoleSessionId() == Process.GetCurrentProcess().SessionId); }
        }
    }
}
