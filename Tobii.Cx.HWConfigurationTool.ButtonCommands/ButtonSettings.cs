/*
 * Holds the three button-to-command assignments, saved as their own XML file through the base
 * class; Deserialize returns a fresh instance with no commands when the file is missing or every
 * load attempt fails.
 */
using System;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands
{
  [Serializable]
  public class ButtonSettings : Settings
  {
    #region Private members

    private const string _settingsFilename = "button_actions.xml";

    #endregion

    #region C-tors

    public ButtonSettings() : base(_settingsFilename){}

    #endregion

    #region Public Get-Set members

    public Command AButtonCommand { set; get; }
    public Command BButtonCommand { set; get; }
    public Command CButtonCommand { set; get; }

    #endregion

    #region Methods

    public static ButtonSettings Deserialize(int maxAttempts = 3)
    {
      return (ButtonSettings)Settings.Deserialize(_settingsFilename, maxAttempts) ?? new ButtonSettings();
    }

    public static String SettingsFilename
    {
      get { return _settingsFilename; }
    }

    /// <summary>
    /// Fixed order A, B, C; an unset button gives a null entry, so the array always has three
    /// elements.
    /// </summary>
    public override Command[] AllCommands
    {
      get
      {
        return new[]
                 {
                   AButtonCommand,
                   BButtonCommand,
                   CButtonCommand
                 };
      }
    }

    #endregion
  }
}
