using Tobii.Cx.HWConfigurationTool.ButtonCommands;

namespace Tobii.Cx.HWConfigurationTool.InputListener
{
    /// <summary>
    /// Runs the commands of the A, B and C buttons (joystick buttons 1, 2 and 3).
    /// </summary>
    internal class ButtonInputListener : InputListener
    {
        protected override string SettingsFilename
        {
            get { return ButtonSettings.SettingsFilename; }
        }

        protected override ButtonCommands.Settings LoadSettings()
        {
            return ButtonSettings.Deserialize();
        }
    }
}
