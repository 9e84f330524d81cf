using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;
using Tobii.Cx.HWConfigurationTool.Logging;

using Forms = System.Windows.Forms;

namespace Tobii.Cx.HWConfigurationTool
{
    /// <summary>
    /// Main class for the application.
    /// </summary>
    internal sealed class Application : ApplicationBase
    {
        /// <summary>
        /// Null when no main window is open; set by ShowWindow and cleared when the window closes.
        /// </summary>
        private HWConfigurationToolWindow _mainWindow;   // Main window of the application.
        private MessageWindow _messageWindow;            // Window to receive broadcast messages.
        private int _pmQuit;                             // Broadcast message id.

        /// <summary>
        /// Handles command line arguments and opens the main window.
        /// </summary>
        /// <param name="isForwarding">Whether the arguments are forwarded from a new instance or not.</param>
        /// <param name="args">The arguments.</param>
        public override void ParseArguments(bool isForwarding, string[] args)
        {
            // Get thread id for owner of current foreground window.
            IntPtr handle = User32.GetForegroundWindow();
            // Input is attached to the foreground window's thread so that Activate can bring this
            // window forward from another process.
            uint processId;
            uint thisThreadId = Kernel32.GetCurrentThreadId();
            uint threadId = User32.GetWindowThreadProcessId(handle, out processId);

            try
            {
                // Attach this thread to the thread owning the current foreground window.
                if (isForwarding)
                {
                    // Only a forwarded launch attaches input; the finally block detaches it under
                    // the same condition.
                    User32.AttachThreadInput(threadId, thisThreadId, true);
                    // Only the first forwarded argument picks the startup page; no arguments means
                    // the default page.
                    ShowWindow(args != null && args.Length > 0 ? args[0] : string.Empty);
                }
                else
                {
                    try
                    {
                        string commandLine = HWConfigurationToolWindow.ParseCommandLineArgument();
                        var showSafetyPageOnStartupSetting = MiscUtils.SafetyShowPageOnStartup;
                        // Only a "safetyPagePopup" launch with the setting turned off skips the
                        // window; any other argument, or the setting on, opens it.
                        if (commandLine != HWConfigurationToolWindow.SafetyStartupCommand || showSafetyPageOnStartupSetting == true)
                        {
                            ShowWindow(string.Empty);
                        }
                        else
                        {
                            Log.InfoFormat("Shutting down, startup arguments was: {0}, and show safety page on startup setting was: {1}",
                                commandLine, showSafetyPageOnStartupSetting);
                            // With ShutdownMode set to OnMainWindowClose and no window created,
                            // the process ends here without the user seeing anything.
                            Shutdown();
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors on the first launch are logged and not rethrown, so OnStartup
                        // does not show its error box for them; the process then ends, as no
                        // main window may be left to close.
                        Log.Fatal("Unhandled exception", e);
                        Shutdown();
                    }
                }
            }
            finally
            {
                // Detach the thread.
                if (isForwarding)
                {
                    User32.AttachThreadInput(threadId, thisThreadId, false);
                }
            }
        }

        protected override void Initialize()
        {
            // Create message window.
            _messageWindow = new MessageWindow();
            // The message window must exist before a quit broadcast or a session-end query can be
            // received.
            _messageWindow.Message += this.OnBroadcastMessage;

            // Register custom Windows message.
            _pmQuit = MessageUtils.RegisterWindowMessage("CSeriesHardwareOptions.Quit");

            // Closing the main window ends the process, including a close caused by a broadcast
            // quit or a system shutdown.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        public override void LoadApplicationResources()
        {
            this.LoadResourceDictionary("Application.xaml");
        }

        private void ShowWindow(string forwardedCommandLine)
        {
            // Forwarded arguments can come in on a thread that is not the dispatcher's, so the
            // call is sent back to the UI thread.
            if (Dispatcher.CheckAccess())
            {
                if (_mainWindow == null)
                {
                    _mainWindow = new HWConfigurationToolWindow();
                    _mainWindow.Closed += OnMainWindowClosed;
                    _mainWindow.Show();
                }
                else
                {
                    if (_mainWindow.WindowState == WindowState.Minimized)
                    {
                        _mainWindow.WindowState = WindowState.Normal;
                    }
                    // -1 is passed with the page index taken from the forwarded command line, so a
                    // second launch can change the visible page.
                    _mainWindow.SetStartupPage(-1, HWConfigurationToolWindow.GetCommandLineStartupPageIndex(forwardedCommandLine));   
                }
                _mainWindow.Activate();
            }
                // Application was probably launched from a different thread.
            else
            {
                Dispatcher.BeginInvoke((Action) (() => ShowWindow(forwardedCommandLine)));
            }
        }

        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            // Removing the handler is necessary since Close() is called from OnBroadcastMessage
            // before OnMainWindowClosed is called, otherwise _mainWindow would be set to null
            // even if a new window has opened.
            if (_mainWindow != null)
            {
                // The handler is detached before the field is cleared, so a window that closes
                // late cannot clear a newer window.
                _mainWindow.Closed -= OnMainWindowClosed;
                _mainWindow = null;
            }
        }

        private void OnBroadcastMessage(object sender, ParameterizedEventArgs<Forms.Message> e)
        {
            Forms.Message m = e.Value;
            if (m.Msg == MessageUtils.WM_QUERYENDSESSION)
            {
                Log.Info("Computer is shutting down or restarting...");
                if (_mainWindow != null)
                {
                    // At system shutdown the window is closed through Close(false), unlike the
                    // broadcast quit path, which uses plain Close().
                    _mainWindow.Close(false);
                }
            }
            // Checked apart from the session-end case, since the registered id is a different
            // message.
            if (e.Value.Msg == _pmQuit)
            {
                Log.InfoFormat("Broadcasted quit message received, shutting down C-Series Hardware Options with process id {0}.", Process.GetCurrentProcess().Id);
                if (_mainWindow != null)
                {
                    _mainWindow.Close();
                }
            }
        }

        protected override void CleanUp()
        {
        }
    }
}
