/*
 * Keeps a most-recent-first list of application-launch commands, capped at
 * MaxNumberRecentApplications and saved to its own XML file through the base class.
 * AddRecentApplication moves an existing entry to the front rather than storing it twice, then
 * trims from the end. It adds no commands to AllCommands.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands
{
  [Serializable]
  public class RecentApplicationsSettings : Settings
  {
    #region Private members

    /// <summary>
    /// Defaults to five; because the property is public and writable, a loaded file can replace it.
    /// </summary>
    private int _maxNumberRecentApplications = 5;
    private const string _settingsFilename = "recent_applications.xml";

    #endregion

    #region c-tors

    public RecentApplicationsSettings() : base(_settingsFilename)
    {
      RecentApplications = new ObservableCollection<RunApplicationCommand>();
    }

    #endregion

    #region Public Get-Set members

    /// <summary>
    /// Unlike the other settings classes, maxAttempts has no default here; a null load result
    /// yields an empty list.
    /// </summary>
    public static RecentApplicationsSettings Deserialize(int maxAttempts)
    {
      return (RecentApplicationsSettings)Settings.Deserialize(_settingsFilename, maxAttempts) ?? new RecentApplicationsSettings();
    }

    public static String SettingsFilename
    {
      get { return _settingsFilename; }
    }

    public int MaxNumberRecentApplications
    {
      get { return _maxNumberRecentApplications; }
      set { _maxNumberRecentApplications = value; }
    }

    public ObservableCollection<RunApplicationCommand> RecentApplications { get; set; }

    #endregion

    #region Methods

    public void AddRecentApplication(RunApplicationCommand application)
    {
      if (RecentApplications == null)
      {
        RecentApplications = new ObservableCollection<RunApplicationCommand>();
      }
      // Removing first means re-adding a known application moves it to index 0; matching uses the
      // command type's equality.
      RemoveRecentApplication(application);
      RecentApplications.Insert(0, application);

      // Example: with a cap of 5 and six entries after the insert, index 5, the oldest, is
      // removed. A cap of zero or less empties the list, including the new entry.
      while (RecentApplications.Count > MaxNumberRecentApplications && RecentApplications.Count > 0)
      {
        RecentApplications.RemoveAt(RecentApplications.Count - 1);
      }
    }

    /// <summary>
    /// Unlike AddRecentApplication, this does not create the list, so RecentApplications must be
    /// non-null.
    /// </summary>
    public void RemoveRecentApplication(RunApplicationCommand application)
    {
      if (RecentApplications.Contains(application))
      {
        RecentApplications.Remove(application);
      }
    }

    public override Command[] AllCommands
    {
      get { return new Command[0]; }
    }

    #endregion
  }
}
