using Tobii.Cx.HWConfigurationTool.ButtonCommands;

namespace Tobii.Cx.HWConfigurationTool.InputListener
{
    /// <summary>
    /// Runs the commands of switch 1 and switch 2 (joystick buttons 1 and 2).
    /// </summary>
    internal class SwitchInputListener : InputListener
    {
        protected override string SettingsFilename
        {
            get { return SwitchSettings.SettingsFilename; }
        }

        protected override ButtonCommands.Settings LoadSettings()
        {
            return SwitchSettings.Deserialize();
        }
    }
}
