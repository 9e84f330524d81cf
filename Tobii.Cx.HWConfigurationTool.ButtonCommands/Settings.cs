/*
 * Base for the settings kinds stored as XML files in a shared folder under the application data
 * folder. Each subclass passes its file name to the constructor. Serialize writes the object as
 * the base type, which the XmlInclude attributes let carry any of the three subclasses, to a
 * temporary file, then swaps it into place with a backup. Deserialize retries a limited number of
 * times and returns null when nothing loads, so subclasses supply a default instance.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands
{
  [Serializable]
  [XmlInclude(typeof (SwitchSettings))]
  [XmlInclude(typeof (RecentApplicationsSettings))]
  [XmlInclude(typeof (ButtonSettings))]
  public abstract class Settings
  {
    #region Public Get-Set members

    public string InputDeviceName { set; get; }
    /// <summary>
    /// The constructor seeds four default names, and the list type ignores duplicate adds.
    /// </summary>
    public UniqueList<string> AlternateInputDeviceNames { set; get; }
    
    #endregion

    #region Private and protected get-set properties

    private const string SettingsFolder = "InputActionSettings";
    private readonly string _settingsFilename;
    /// <summary>
    /// Despite the name, this returns the folder, not a file path; each read creates the folder if
    /// it is missing, so callers can combine a file name with it and write at once.
    /// </summary>
    public static string SettingsFilenamePath {
      get {
        var settingsDirectory = Path.Combine(MiscUtils.AppDataFolder, SettingsFolder);
        if (!Directory.Exists(settingsDirectory))
        {
          Directory.CreateDirectory(settingsDirectory);
        }
        return settingsDirectory;
      }
    }

    #endregion

    #region C-tors

    protected Settings(string settingsFilename)
    {
      _settingsFilename = settingsFilename;
      AlternateInputDeviceNames = new UniqueList<string>
                                      {
                                        "AnyCom JoyBox",
                                        "USB  Joystick",
                                        "2 axis 8 button joystick",
                                        "2 axis 10 button joystick"
                                      };
    }

    #endregion

    #region Abstract

    public abstract Command[] AllCommands { get; }

    #endregion

    #region Methods
    public bool Serialize()
    {
      bool result = false;

      // Writing to a .tmp sibling first leaves the existing file untouched if serialization throws
      // midway.
      string tempPath = Path.Combine(SettingsFilenamePath, _settingsFilename + ".tmp");

      try
      {
        using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          // Serializing as the base type records the concrete subclass, which Deserialize needs to
          // cast the result back.
          var serializer = new XmlSerializer(typeof (Settings));
          serializer.Serialize(fs, this);
          // Flush empties the managed buffers; the handle is then passed to the Kernel32 wrapper
          // before the file is closed and swapped in.
          fs.Flush();
          Kernel32.FlushFileBuffersWrapper(fs.SafeFileHandle);
          result = true;
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        Log.ErrorFormat(ex, "Unable to serialize settings file ({0}), UnauthorizedAccessException.", tempPath);
      }
      catch (Exception ex)
      {
        Log.ErrorFormat(ex, "Unable to serialize settings file ({0})", tempPath);
      }

      // result is true here only when the temp file was fully written.
      if (result)
      {
        var path = Path.Combine(SettingsFilenamePath, _settingsFilename);
        var backupPath = Path.Combine(SettingsFilenamePath, _settingsFilename + ".bak");
        try
        {
          if (File.Exists(path))
          {
            // File.Replace swaps the temp file in and keeps the previous file as .bak; File.Move
            // covers the first save, when there is nothing to replace.
            File.Replace(tempPath, path, backupPath);
          }
          else
          {
            File.Move(tempPath, path);
          }
        }
        catch (Exception ex)
        {
          Log.ErrorFormat(ex, "Unable to replace {0} with {1}, and create backup {2}", path, tempPath, backupPath);
          // The .tmp file may remain after a failure; the next Serialize overwrites it because it
          // opens with FileMode.Create.
          result = false;
        }

        // All users must have full control over this directory
        if (result)
        {
          // Access is granted on the folder, not the file, and only after a successful save; the
          // check keeps the rule from being added again on every save.
          SecurityIdentifier sidBuiltinUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
          if (!FileAccessRightsUtils.CheckAccessRights(SettingsFilenamePath, sidBuiltinUsers,
                                                       FileSystemRights.FullControl))
          {
            FileAccessRightsUtils.AddAccess(SettingsFilenamePath, sidBuiltinUsers, FileSystemRights.FullControl);
          }
        }
      }


      return result;
    }

    /// <summary>
    /// The public entry starts at attempt 1; a maxAttempts of 1 or less means a single try.
    /// </summary>
    public static Settings Deserialize(string settingsFilename, int maxAttempts)
    {
      return Deserialize(settingsFilename, 1, maxAttempts);
    }

    /// <summary>
    /// attempt counts from 1. Returns null when the file is missing or every attempt fails; a
    /// retry's result is returned to the caller.
    /// </summary>
    private static Settings Deserialize(string settingsFilename, int attempt, int maxAttempts)
    {
      Settings deserializedData = null;

      string path = Path.Combine(SettingsFilenamePath, settingsFilename);
      // A missing file is not an error: it returns null with no retry and no sleep.
      if (File.Exists(path))
      {
        if (attempt > 1)
        {
          Thread.Sleep(500); // wait for a while, since there seem to be a process saving the file right now.
        }
        try
        {
          var serializer = new XmlSerializer(typeof (Settings));
          // FileShare.Read lets other readers open the file at the same time but not writers.
          using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
          {
            deserializedData = (Settings)serializer.Deserialize(fs);
          }
        }
        catch (Exception ex)
        {
          // The contents are read only for the log message; any failure while reading them is
          // swallowed so the original error is still logged.
          string fileContents = string.Empty;
          try
          {
            using (var reader = new StreamReader(path))
            {
              fileContents = reader.ReadToEnd();
            }
          }
          catch
          {}
          Log.ErrorFormat(ex, "Unable to deserialize settings file ({0}), attempt {1} of {2}, contents:{3}{4}", path, attempt, maxAttempts, Environment.NewLine, fileContents);

          // With maxAttempts of 3 there are at most two further attempts, made at once on this
          // thread.
          if (attempt < maxAttempts)
          {
            // Each retry recurses, so the sleep for a failed attempt happens at the start of the
            // next call.
            deserializedData = Deserialize(settingsFilename, attempt + 1, maxAttempts);
          }
        }
      }

      return deserializedData;
    }

    #endregion
  }
}
