/*
 * Runs the body of the Windows service. A worker thread builds the power board proxy and its
 * helpers, opens three WCF service hosts and wires up the board events. It then polls a volatile
 * exit flag every 50 ms until Stop sets it, and closes the hosts on the way out. Most state lives
 * in static fields, which the public static getters expose to other code and which event handlers,
 * the timer callback and service control callbacks share across threads. Serial number replies
 * from the board drive licensing updates, a bounded retry and a restore from a settings backup
 * that can happen at most once. Session and power notifications push the current user's safety
 * settings to the board, and a timer relaunches listed applications in the active console session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Audio;
using Tobii.Cx.Common.Settings;
using Tobii.Cx.Service.PowerBoard;
using Tobii.Cx.Service.PowerBoard.IO.Ports;
using Tobii.Cx.Service.Temperature;
using Tobii.Cx.Win32;

namespace Tobii.Cx.Service
{
    public class ServiceLogic
    {
        /// <summary>
        /// Number of extra serial number requests allowed after consecutive failed replies;
        /// _serialNumberRetries is compared to it before each retry.
        /// </summary>
        private const int SerialNumberMaxRetries = 5;
        private static PowerBoard.PowerBoard _powerBoardProxy;
        /// <summary>
        /// Consecutive failed serial number replies; any successful reply resets it to zero.
        /// </summary>
        private static int _serialNumberRetries;
        /// <summary>
        /// Last serial number taken from the board or restored from backup, compared with each new
        /// reply to detect a change.
        /// </summary>
        private static string _serialNumber;
        private static AudioLoopback _audioLoopback;
        private static PowerBoardSafetySettings _safetySettings;
        /// <summary>
        /// Created in ServiceWorkerMethod with no due time, so it runs StartProcessInCurrentSession
        /// only after a caller sets a schedule through Change via the public getter.
        /// </summary>
        private static Timer _sessionStayAliveApplicationsTimer;
        /// <summary>
        /// Maps a process name, as matched by Process.GetProcessesByName, to the command line used
        /// to start it.
        /// </summary>
        private static Dictionary<string, string> _sessionStayAliveApplications;
        /// <summary>
        /// Starts true and is set false only when ServiceWorkerMethod begins; both wait loops end
        /// once Stop sets it true again. It is volatile so the polling worker sees a write made on
        /// the control thread.
        /// </summary>
        private volatile bool _toExit = true;
        /// <summary>
        /// Post-incremented on each call to ResetStoredSerialNumber, so only the first call passes
        /// zero.
        /// </summary>
        private static int _serialNumberResetAttempt;
        private static PowerBoardSettingsBackup _powerBoardSettingsBackup;
        private static ExternalPowerWatchdog _externalPowerWatchdog;
        private static TemperatureMonitor _temperatureMonitor;
        public static PowerBoard.PowerBoard PowerBoardProxy
        {
            get { return _powerBoardProxy; }
        }
        public static AudioLoopback AudioLoopback
        {
            get { return _audioLoopback; }
        }
        public static PowerBoardSafetySettings SafetySettings
        {
            get { return _safetySettings; }
        }
        public static Dictionary<string, string> SessionStayAliveApplications
        {
            get { return _sessionStayAliveApplications; }
        }
        public static Timer SessionStayAliveApplicationsTimer
        {
            get { return _sessionStayAliveApplicationsTimer; }
        }
        /// <summary>
        /// Sets the exit flag first, so the worker loop ends within about one 50 ms sleep. It then
        /// stops the audio loopback and the temperature timer and disposes the proxy. The proxy
        /// field is nulled, so later calls that test it for null, such as CheckGsmStatus and the
        /// logoff branch of OnSessionChange, do nothing.
        /// </summary>
        internal void Stop()
        {
            _toExit = true;

            if (_audioLoopback != null)
                _audioLoopback.Stop();

            if (_temperatureMonitor != null)
                _temperatureMonitor.Stop();

            if (_powerBoardProxy != null)
            {
                _powerBoardProxy.Dispose();
                _powerBoardProxy = null;
            }

            Log.Info("C-Series System Service stop");
        }
        internal void OnShutdown()
        {
            Log.Info("C-Series System Service shutdown");
        }
        /// <summary>
        /// Only a resume from suspend is handled: the current user is looked up again, and flight
        /// mode and GSM state are reapplied from the settings file.
        /// </summary>
        internal void OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
            {
                Log.Info("Checking GSM status and current user's safety settings after resume.");

                if (_safetySettings != null)
                {
                    _safetySettings.FindCurrentUser();
                }

                CheckGsmStatus();
            }
        }
        /// <summary>
        /// A logon or console connect reads the session's user name; IntPtr.Zero as the server
        /// handle means the local server. A null or empty name leaves the safety settings as they
        /// are. Any exception is logged and not rethrown, so a failure here does not reach the
        /// service control handler.
        /// </summary>
        internal void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (changeDescription.Reason == SessionChangeReason.ConsoleConnect
                || changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                try
                {
                    string user = WtsApi.GetUserName(IntPtr.Zero, changeDescription.SessionId);
                    if (!String.IsNullOrEmpty(user))
                    {
                        Log.InfoFormat("Session change current user: {0}", user);

                        if (_safetySettings != null)
                        {
                            _safetySettings.CurrentUser = user;
                            _safetySettings.UpdatePowerBoard();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error in OnSessionChange", ex);
                }
            }
            else if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                // Safety setting is controlled by user via Cx Server and is protected by OS.
                // Entity using these settings is a specific Windows user and is logging off.
                // If settings, such as a speaker state, are left non-default after logging
                // off, those settings would affect any other Windows user; therefore make 
                // sure to reset settings controlled by _safety settings_ to default.
                Log.Info("User log off, clearing safety settings.");
                if (_powerBoardProxy != null)
                {
                    _powerBoardProxy.SetSpeakerOperationAllow(0);
                    _powerBoardProxy.SetMountedModeAllow(0);
                }
                // do not reset backlight settings
            }
        }
        /// <summary>
        /// Restores the serial number and then the backed-up board settings, but only when attempt
        /// is 0 and a backup exists. Callers pass _serialNumberResetAttempt++, and that counter is
        /// never reset, so this acts at most once per process. Because of the short-circuit
        /// &amp;&amp;, RestoreSerialNumber runs only after both tests pass; when it runs, it
        /// assigns _serialNumber as an out argument whatever it returns.
        /// </summary>
        private static void ResetStoredSerialNumber(int attempt)
        {
            if (attempt < 1 && _powerBoardSettingsBackup != null && _powerBoardSettingsBackup.RestoreSerialNumber(out _serialNumber))
            {
                CxLicensingApi.OnSerialNumberChanged(_serialNumber);

                // replace power board settings with backup copy to ensure that it is in working state
                _powerBoardSettingsBackup.RestoreSettings();
            }
        }

        /// <summary>
        /// Handles the board's serial number reply. On success, licensing receives the reply and
        /// returns the number as a string. Only a changed value is checked against the backup,
        /// stored there if valid, and followed by a GSM and flight mode check. On failure, a new
        /// request is sent while retries remain: with _serialNumberRetries at 0 to 4 it increments
        /// and asks again. On the sixth failure in a row, when the counter is 5, it falls back to
        /// ResetStoredSerialNumber.
        /// </summary>
        private static void OnSerialNumberChanged(object sender, PowerBoardEventArgs args)
        {
            if (args.Success)
            {
                string serialNumber = CxLicensingApi.OnSerialNumberChanged(sender, args);

                if (serialNumber != _serialNumber)
                {
                    _serialNumber = serialNumber;
                    // _serialNumber was already updated above, so if a later reply repeats the
                    // same value, that reply skips this check.
                    if (_powerBoardSettingsBackup.VerifySerialNumber(serialNumber))
                    {
                        _powerBoardSettingsBackup.SerialNumber = serialNumber;
                    }
                    else
                    {
                        Log.Warn("Received invalid serial number '" + serialNumber + "'");
                        ResetStoredSerialNumber(_serialNumberResetAttempt++);
                    }

                    CheckGsmStatus();
                }

                // Any successful reply, changed or not, ends the current run of retries.
                _serialNumberRetries = 0;
            }
            else
            {
                Log.InfoFormat("Serial number update failure, retrying {0}...",
                    _serialNumberRetries + 1);

                if (_serialNumberRetries < SerialNumberMaxRetries)
                {
                    ++_serialNumberRetries;
                    // The reply to this request comes back through this same handler, which forms
                    // the retry loop.
                    _powerBoardProxy.RefreshSetting(PowerBoardSetting.SerialNumber);
                }
                else
                {
                    Log.Warn("Failed to retrieve serial number.");
                    ResetStoredSerialNumber(_serialNumberResetAttempt++);
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread started by TobiiCxService.OnStart and blocks until Stop sets
        /// the exit flag. A failure to build the proxy or open a host is logged and rethrown. The
        /// exception then leaves the thread unhandled and reaches the AppDomain handler in
        /// TobiiCxService.
        /// </summary>
        public void ServiceWorkerMethod()
        {
            _toExit = false;
            // A failure to set up logging is swallowed, so the service still starts without a log.
            try
            {
                Log.Configure("C-Series System Service");
                Log.Info("Starting Tobii System Service.");
            }
            catch
            {
            }

            // Any non-empty CX_SERVER_DUMMY value skips all hardware and hosts and only waits for
            // Stop.
            if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("CX_SERVER_DUMMY")))
            {
                ServiceWorkerMethodDummy();
                return;
            }

            // Each of the three catches nulls the proxy, logs and rethrows. Exception types not
            // listed here propagate without the proxy being cleared.
            try
            {
                _powerBoardProxy = new PowerBoard.PowerBoard();
                _powerBoardSettingsBackup = new PowerBoardSettingsBackup(_powerBoardProxy);
                _externalPowerWatchdog = new ExternalPowerWatchdog(_powerBoardProxy);
                _externalPowerWatchdog.Init();
            }
            catch (ComPortNotAvailableException ex)
            {
                _powerBoardProxy = null;
                Log.Fatal("Error in TobiiCxService constructor", ex);
                throw;
            }
            catch (UnauthorizedAccessException uex)
            {
                _powerBoardProxy = null;
                Log.Fatal("Error in TobiiCxService constructor", uex);
                throw;
            }
            catch (IOException ioex)
            {
                _powerBoardProxy = null;
                Log.Fatal("Hardware service failure", ioex);
                throw;
            }

            // The hosts start as null so the finally block can tell which ones were opened; the
            // Close helpers skip null.
            ServiceHost powerBoardService = null;
            ServiceHost licensingService = null;
            ServiceHost utilityService = null;
            try
            {
                // Hosts open in the order utility, licensing, power board, and all three are open
                // before any board event is subscribed. If one fails to open, the later ones stay
                // null.
                utilityService = OpenCxUtilityApi();
                licensingService = OpenCxLicensingApi();
                powerBoardService = OpenCxPowerBoardApi();

                SubscribeToPowerBoardEvents();

                _sessionStayAliveApplicationsTimer = new Timer(StartProcessInCurrentSession);
                _sessionStayAliveApplications = new Dictionary<string, string>();

                _safetySettings = new PowerBoardSafetySettings(_powerBoardProxy);
                // Looks up the current user once at start; session and resume notifications update
                // it later.
                _safetySettings.FindCurrentUser();

                _audioLoopback = new AudioLoopback();

                _temperatureMonitor = new TemperatureMonitor(_powerBoardProxy);
                _temperatureMonitor.Start();

                // Action loop
                do
                {
                    // The loop only waits. The work happens in event handlers, host calls and
                    // timer callbacks on other threads, and the 50 ms sleep bounds how long Stop
                    // takes to be noticed.
                    Thread.Sleep(50);
                }
                while (!_toExit);
            }
            catch (ThreadAbortException aex)
            {
                // Raised when OnStop aborts the thread after its 50 ms join. The runtime rethrows
                // ThreadAbortException at the end of this catch, but the finally block still runs
                // first.
                Log.Warn("TobiiCxService.WorkerThread: Thread abort signaled.", aex);
            }
            catch (Exception ex)
            {
                // Other exceptions are logged here and rethrown once the finally cleanup has run.
                Log.Fatal("TobiiCxService.WorkerThread: Exception", ex);
                throw;
            }
            finally
            {
                // Closes hosts in the reverse order of opening, then clears the board
                // subscriptions. Each Close helper logs its own errors, so one failing close does
                // not skip the rest.
                CloseCxPowerBoardApi(powerBoardService);
                CloseCxLicensingApi(licensingService);
                CloseCxUtilityApi(utilityService);
                UnSubscribeToPowerBoardEvents();
            }
        }
        /// <summary>
        /// Waits on the same exit flag without touching hardware or hosts; only the log line marks
        /// this mode.
        /// </summary>
        public void ServiceWorkerMethodDummy()
        {
            Log.Info("Service is in dummy mode");
            do
            {
                Thread.Sleep(50);
            }
            while (!_toExit);
        }
        /// <summary>
        /// Subscribes the serial number handler and requests the number first. An IOException there
        /// nulls the proxy and rethrows, ending ServiceWorkerMethod through its general catch.
        /// Button and radio answer events then go to the proxy's radio handler. Finally, every
        /// value of PowerBoardEvent is also forwarded to CxPowerBoardApi.OnTransmittEvents, so
        /// events that have a specific handler get both.
        /// </summary>
        private static void SubscribeToPowerBoardEvents()
        {
            if (PowerBoardProxy != null)
            {
                try
                {
                    _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.StringSerialNumber, OnSerialNumberChanged);
                    // The request is sent after the subscription, so its reply is handled by
                    // OnSerialNumberChanged.
                    _powerBoardProxy.RefreshSetting(PowerBoardSetting.SerialNumber);
                }
                catch (IOException ioex)
                {
                    _powerBoardProxy = null;

                    Log.Fatal("License service failure", ioex);
                    throw;
                }

                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.Button2LongPressed, _powerBoardProxy.OnWirelessRadioConnectionChanged);
                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.ButtonTripleClick, _powerBoardProxy.OnWirelessRadioConnectionChanged);
                // The radios' answers keep the proxy's radio state, which flight mode saves and restores.
                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.BluetoothOnOffResponse, _powerBoardProxy.OnWirelessRadioConnectionChanged);
                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.WirelessLanStateResponse, _powerBoardProxy.OnWirelessRadioConnectionChanged);
                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.GpsOnOffResponse, _powerBoardProxy.OnWirelessRadioConnectionChanged);

                // Enum.GetValues lists every defined value, so a value added to PowerBoardEvent is
                // forwarded without a change here.
                foreach (PowerBoardEvent boardEvent in Enum.GetValues(typeof(PowerBoardEvent)))
                    PowerBoardProxy.Subscribe<PowerBoardEventArgs>(boardEvent, CxPowerBoardApi.OnTransmittEvents);
            }
        }
        private static void UnSubscribeToPowerBoardEvents()
        {
            if (PowerBoardProxy != null)
            {
                PowerBoardProxy.ClearAllSubscriptions();
            }
        }
        /// <summary>
        /// Builds a ServiceHost for one contract type, whose endpoints come from the application
        /// configuration. The three listed exception types are logged as fatal and rethrown, so the
        /// worker's finally still closes hosts opened earlier.
        /// </summary>
        private static ServiceHost OpenCxPowerBoardApi()
        {
            ServiceHost powerBoardService;
            try
            {
                powerBoardService = new ServiceHost(typeof(CxPowerBoardApi));
                powerBoardService.Open();
            }
            catch (InvalidOperationException ioex)
            {
                Log.Fatal("OpenCxPowerBoardApi: InvalidOperationException", ioex);
                throw;
            }
            catch (System.TimeoutException tex)
            {
                Log.Fatal("OpenCxPowerBoardApi: TimeoutException", tex);
                throw;
            }
            catch (CommunicationException cex)
            {
                Log.Fatal("OpenCxPowerBoardApi: CommunicationException", cex);
                throw;
            }

            return powerBoardService;
        }
        /// <summary>
        /// Close failures are logged and not rethrown, so inside the worker's finally block one
        /// failing host does not skip the closes after it.
        /// </summary>
        private static void CloseCxPowerBoardApi(ICommunicationObject powerBoardService)
        {
            try
            {
                if (powerBoardService != null)
                    powerBoardService.Close();
            }
            catch (CommunicationException ce)
            {
                Log.Fatal("CloseCxPowerBoardApi: CommunicationException", ce);
            }
            catch (System.TimeoutException te)
            {
                Log.Fatal("CloseCxPowerBoardApi: TimeoutException", te);
            }
        }
        /// <summary>
        /// Same pattern as OpenCxPowerBoardApi, for the licensing contract type.
        /// </summary>
        private static ServiceHost OpenCxLicensingApi()
        {
            ServiceHost licensingService;
            try
            {
                licensingService = new ServiceHost(typeof(CxLicensingApi));
                licensingService.Open();
            }
            catch (InvalidOperationException ioex)
            {
                Log.Fatal("OpenCxLicensingApi: InvalidOperationException", ioex);
                throw;
            }
            catch (System.TimeoutException tex)
            {
                Log.Fatal("OpenCxLicensingApi: TimeoutException", tex);
                throw;
            }
            catch (CommunicationException cex)
            {
                Log.Fatal("OpenCxLicensingApi: CommunicationException", cex);
                throw;
            }

            return licensingService;
        }
        /// <summary>
        /// Same pattern as CloseCxPowerBoardApi: a null host is skipped and errors are only logged.
        /// </summary>
        private static void CloseCxLicensingApi(ICommunicationObject licensingService)
        {
            try
            {
                if (licensingService != null)
                    licensingService.Close();
            }
            catch (CommunicationException ce)
            {
                Log.Fatal("CloseCxLicensingApi: CommunicationException", ce);
            }
            catch (System.TimeoutException te)
            {
                Log.Fatal("CloseCxLicensingApi: TimeoutException", te);
            }
        }
        /// <summary>
        /// Same pattern as OpenCxPowerBoardApi, for the utility contract type.
        /// </summary>
        private static ServiceHost OpenCxUtilityApi()
        {
            ServiceHost utilityService;
            try
            {
                utilityService = new ServiceHost(typeof(CxUtilityApi));
                utilityService.Open();
            }
            catch (InvalidOperationException ioex)
            {
                Log.Fatal("OpenCxUtilityApi: InvalidOperationException", ioex);
                throw;
            }
            catch (System.TimeoutException tex)
            {
                Log.Fatal("OpenCxUtilityApi: TimeoutException", tex);
                throw;
            }
            catch (CommunicationException cex)
            {
                Log.Fatal("OpenCxUtilityApi: CommunicationException", cex);
                throw;
            }

            return utilityService;
        }
        /// <summary>
        /// Same pattern as CloseCxPowerBoardApi: a null host is skipped and errors are only logged.
        /// </summary>
        private static void CloseCxUtilityApi(ICommunicationObject utilityService)
        {
            try
            {
                if (utilityService != null)
                    utilityService.Close();
            }
            catch (CommunicationException ce)
            {
                Log.Fatal("CloseCxUtilityApi: CommunicationException", ce);
            }
            catch (System.TimeoutException te)
            {
                Log.Fatal("CloseCxUtilityApi: TimeoutException", te);
            }
        }

        /// <summary>
        /// Reapplies the stored wireless state. Flight mode goes straight onto the proxy, and GSM
        /// goes through a new CxPowerBoardApi instance's SetGsmEnabled. It runs after resume and
        /// after a changed serial number. With no proxy it does nothing, and with no settings file
        /// it only logs a warning.
        /// </summary>
        private static void CheckGsmStatus()
        {
            if (_powerBoardProxy == null)
            {
                return;
            }

            PowerBoardSettings settings = _powerBoardProxy.SettingsInFile;
            if (settings != null)
            {
                _powerBoardProxy.FlightModeEnabled = settings.WirelessState.FlightModeState;
                new CxPowerBoardApi().SetGsmEnabled(settings.WirelessState.GsmState);
            }
            else
            {
                Log.Warn("CheckGsmStatus(): No CxService settings file found.");
            }
        }

        /// <summary>
        /// Timer callback. For each listed name, it checks whether a process of that name runs in
        /// the active console session. If none does, it takes that session's user token and starts
        /// the mapped command line as that user. A failed token query skips the app without a log
        /// entry. Any exception is logged per app, so one failure does not stop the others.
        /// </summary>
        private static void StartProcessInCurrentSession(object state)
        {
            if (_sessionStayAliveApplications == null)
            {
                Log.Error("Stay alive applications list was null.");
                return;
            }
            foreach (string app in _sessionStayAliveApplications.Keys)
            {
                try
                {
                    int activeSessionId = Kernel32.WTSGetActiveConsoleSessionId();

                    Process[] processes = Process.GetProcessesByName(app);
                    bool isAlive = false;
                    // Processes of the same name in other sessions, such as another user's, do not
                    // count as alive.
                    foreach (Process process in processes)
                    {
                        if (process.SessionId == activeSessionId)
                        {
                            isAlive = true;
                        }
                    }
                    if (!isAlive)
                    {
                        Log.InfoFormat("Creating {0} process in session {1}", app,
                                       Kernel32.WTSGetActiveConsoleSessionId());
                        IntPtr token;
                        // On success the token is closed below, whether or not the process starts.
                        if (WtsApi.WTSQueryUserToken((uint)activeSessionId, out token))
                        {
                            // create process on logged in user's session
                            AdvApi32.STARTUPINFO startupInfo = new AdvApi32.STARTUPINFO();
                            // The temp folder check runs before every launch, not once.
                            CheckTempFolderReadAccess();
                            AdvApi32.PROCESS_INFORMATION processInformation;
                            // With a null application name, the executable is taken from the start
                            // of the command line. No handles are inherited, the zero environment
                            // pointer gives the child this service's environment, and the null
                            // directory gives it this process's current directory.
                            bool status = AdvApi32.CreateProcessAsUser(token, null, _sessionStayAliveApplications[app],
                                                                       IntPtr.Zero,
                                                                       IntPtr.Zero, false, 0, IntPtr.Zero, null,
                                                                       ref startupInfo,
                                                                       out processInformation);
                            Log.InfoFormat("Created {0} process ({1}) {2}.", app, processInformation.dwProcessId,
                                           status ? "success" : "failure");
                            // The process and thread handles are filled in only on success, so
                            // they are closed only then.
                            if (status)
                            {
                                Kernel32.CloseHandle(processInformation.hProcess);
                                Kernel32.CloseHandle(processInformation.hThread);
                            }
                            Kernel32.CloseHandle(token);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat(ex, "Error while recovering {0} ({1})", app,
                                    _sessionStayAliveApplications.ContainsKey(app)
                                        ? _sessionStayAliveApplications[app]
                                        : "???");
                }
            }
        }

        /// <summary>
        /// Looks for an explicit Read rule for the built-in Users group on the temp folder returned
        /// for this process, and adds an Allow Read rule when none matches.
        /// </summary>
        private static void CheckTempFolderReadAccess()
        {
            SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

            string tempPath = Path.GetTempPath();
            bool result = CheckAccessRights(tempPath, usersSid, FileSystemRights.Read);
            Log.InfoFormat("Checking {0} access on {1} for {2}, result is {3}.", FileSystemRights.Read, tempPath,
                           usersSid, result);
            if (!result)
            {
                AddAccess(tempPath, usersSid, FileSystemRights.Read);
            }
        }

        /// <summary>
        /// Looks only at explicit rules, because the true, false arguments drop inherited ones, and
        /// the rules are translated to SIDs. It returns true on the first rule for the SID whose
        /// rights contain every requested bit. For example, a ReadAndExecute rule holds all the
        /// Read bits and passes. A null SID returns false.
        /// </summary>
        private static bool CheckAccessRights(string directory, SecurityIdentifier sid, FileSystemRights rights)
        {
            if (sid == null)
                return false;

            AuthorizationRuleCollection rules = Directory.GetAccessControl(directory).GetAccessRules
                (true, false, typeof(SecurityIdentifier));
            foreach (AuthorizationRule rule in rules)
            {
                if (rule is FileSystemAccessRule && rule.IdentityReference == sid)
                {
                    FileSystemAccessRule fileSystemAccessRule = (FileSystemAccessRule)rule;

                    Log.Info("File system rights: " + fileSystemAccessRule.FileSystemRights);

                    if ((fileSystemAccessRule.FileSystemRights & rights) == rights)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds an Allow rule to the directory's current ACL and writes the ACL back. Any failure,
        /// such as lacking permission to change the ACL, is logged as a warning and not rethrown.
        /// </summary>
        private static void AddAccess(string directory, SecurityIdentifier sid, FileSystemRights addRights)
        {
            try
            {
                Log.InfoFormat("Adding {0} access on {1} for {2}.", addRights, directory, sid);
                DirectorySecurity dSecurity = Directory.GetAccessControl(directory);
                FileSystemAccessRule fAccessRule = new FileSystemAccessRule(sid, addRights,
                                                                            AccessControlType.Allow);
                dSecurity.AddAccessRule(fAccessRule);
                Directory.SetAccessControl(directory, dSecurity);
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("Failed to add {0} access on {1} for {2}.", addRights, directory, sid), e);
            }
        }
    }
}
