/*
 * Stores a program path and argument string as a serializable command, launches that program when
 * executed, then tries to bring its main window to the front. ExecuteCommand starts the process
 * and queues SetForegroundProcess on the WPF application dispatcher, which waits for input idle,
 * sets the foreground window and disposes the Process object. Display text comes from the file's
 * version description, falling back to the file name or the raw path. Equality and hashing use
 * only the path and arguments.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications {
    [Serializable]
    public class RunApplicationCommand : Command {
        public RunApplicationCommand() {}

        public RunApplicationCommand(string applicationPath, string arguments) {
            ApplicationPath = applicationPath;
            Arguments = arguments;
        }

        public string ApplicationPath { get; set; }
        public string Arguments { get; set; }

        public string ApplicationDescription {
            get {
                string description = string.Empty;
                // File.Exists returns false for a null or missing path, so version info is read
                // only from an existing file.
                if (System.IO.File.Exists(ApplicationPath)) {
                    var versionInfo = FileVersionInfo.GetVersionInfo(ApplicationPath);
                    description = versionInfo.FileDescription;
                }

                // With no FileDescription, a path to app.exe yields "app.exe"; an empty file name
                // falls back to the whole path.
                if(string.IsNullOrEmpty(description))
                    description = System.IO.Path.GetFileName(ApplicationPath);
                if (string.IsNullOrEmpty(description))
                    description = ApplicationPath;

                return description;
            }
        }

        public override void ExecuteCommand() {
            Log.InfoFormat("Starting application: {0}{1}Arguments: {2}", ApplicationPath, Environment.NewLine, Arguments);

            var psi = new ProcessStartInfo(ApplicationPath, Arguments);
            // Process.Start may return null when no new process is started; SetForegroundProcess
            // checks for that.
            var process = Process.Start(psi);

            // BeginInvoke queues the call and returns at once, passing the process as the
            // delegate's single argument.
            Application.Current.Dispatcher.BeginInvoke(new SetForegroundProcessDelegate(SetForegroundProcess), new[] { process });
        }

        private static void SetForegroundProcess(Process p) {
            if (p == null) {
                return;
            }
            try {
                // This wait of up to 60000 ms runs on the dispatcher thread; a timeout is only
                // logged and the window lookup still proceeds.
                if (!p.WaitForInputIdle(60000)) {
                    Log.InfoFormat("Could not wait for input idle.");
                }
                var hwnd = p.MainWindowHandle;
                if (hwnd != IntPtr.Zero) {
                    // Found the window
                    if (!User32.SetForegroundWindow(hwnd)) {
                        Log.InfoFormat("Could not set started application as foreground window.");
                    }
                } else {
                    Log.InfoFormat("Could not set started application as foreground window ({0}, {1}).", p != null, hwnd != IntPtr.Zero);
                }
            } catch (Exception e) {
                Log.Info("Failed to set forground window.", e);
            } finally {
                // Disposes the Process even if a step above threw; the started program keeps
                // running.
                p.Dispose();
            }
        }

        public override string Description {
            get {
                var description = ApplicationDescription;
                // For example, "app.exe" with "-x" becomes "app.exe (-x)".
                if (!string.IsNullOrEmpty(Arguments)) {
                    description += " (" + Arguments + ")";
                }

                return description;
            }
        }

        public override string ToString() {
            return Description;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a derived-class instance never equals a
            // RunApplicationCommand.
            if (obj.GetType() != typeof (RunApplicationCommand)) return false;
            return Equals((RunApplicationCommand) obj);
        }

        public bool Equals(RunApplicationCommand obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.ApplicationPath, ApplicationPath) && Equals(obj.Arguments, Arguments);
        }

        public override int GetHashCode() {
            unchecked {
                // unchecked lets the multiply by 397 wrap instead of throwing; null fields
                // contribute 0.
                return ((ApplicationPath != null ? ApplicationPath.GetHashCode() : 0)*397) ^ (Arguments != null ? Arguments.GetHashCode() : 0);
            }
        }

        public static bool operator ==(RunApplicationCommand left, RunApplicationCommand right) {
            return Equals(left, right);
        }

        public static bool operator !=(RunApplicationCommand left, RunApplicationCommand right) {
            return !Equals(left, right);
        }

        private delegate void SetForegroundProcessDelegate(Process p);
    }
}
