/*
 * Holds the two switch-to-command assignments, saved to their own XML file through the base class;
 * Deserialize falls back to a new instance with both commands unset when loading yields nothing.
 */
using System;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands
{
  [Serializable]
  public class SwitchSettings : Settings
  {
    #region Private members

    private const string _settingsFilename = "switch_actions.xml";

    #endregion

    #region c-tors

    public SwitchSettings() : base(_settingsFilename){}

    #endregion

    #region Public Get-Set members

    public Command Switch1Command { set; get; }
    public Command Switch2Command { set; get; }

    #endregion

    #region Methods

    public static SwitchSettings Deserialize(int maxAttempts = 3)
    {
      return (SwitchSettings)Settings.Deserialize(_settingsFilename, maxAttempts) ?? new SwitchSettings();
    }

    public static String SettingsFilename
    {
      get { return _settingsFilename; }
    }

    /// <summary>
    /// Always two entries, Switch1 first; an unset switch appears as null.
    /// </summary>
    public override Command[] AllCommands
    {
      get
      {
        return new[]
                 {
                   Switch1Command,
                   Switch2Command
                 };
      }
    }

    #endregion
  }
}
