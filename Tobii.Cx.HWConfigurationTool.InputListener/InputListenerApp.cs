using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.InputListener.ConnectionWatchdog;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.InputListener
{
    /// <summary>
    /// Interaction logic for InputListenerApp
    /// </summary>
    public class InputListenerApp : System.Windows.Application
    {
        #region Fields
        private enum ApplicationPowerModes
        {
            Running,
            Suspend,
            Exit
        }

        private ButtonInputListener _buttonInputListener;
        private SwitchInputListener _switchInputListener;
        private static bool _isRestarting;

        private MessageWindow _messageWindow;
        private int _pmQuit;

        private bool _isClosingOtherApplicationInstances;

        private ConnectionWatchdogTray _connectionWatchdog;
        private int _pmEyeTrackerRestartRequest;

        private Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.BatteryMonitorManager _batteryMonitorManager;
        private Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power.IPowerSupplyStatusProvider _dummyPowerSupplyStatusProvider;
       
        private readonly static object BatteryMonitorLock = new Object();
        private ConnectionWatchdog.NotifierWindow _batteryErrorNotifierWindow;
        private System.Threading.Timer _batteryFaultedNotificationTimer;

        private TaskScheduler _uiScheduler;

        //current power mode of the system
        ApplicationPowerModes _applicationPowerMode = ApplicationPowerModes.Running;

        #endregion                

        #region Protected methods

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs"/> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Start with running
            _applicationPowerMode = ApplicationPowerModes.Running;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            SetupLog();
            Log.InfoFormat("C-Series Input Listener starting for session {0}", Process.GetCurrentProcess().SessionId);

            DispatcherUnhandledException += InputListenerApp_DispatcherUnhandledException;
            SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
            

            // Close the current instances of this application, in case some remain.
            // More than one instance can only be run in Windows 8 mode, meaning only one
            // instance works at a given time in the final system.
            // This code is here to handle legacy applications that don't have the ability to shut down
            // only their old instances.
            CloseAllOtherInstances();
            LoadLocalizedResources();
            SetupInputListeners();
            SetupMessageWindow();
            AddRecoveryInService();
            InitConnectionWatchdog();
            InitBatteryWatchdog();
        }

        /// <summary>
        /// Handles the received Windows messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMessage(object sender, ParameterizedEventArgs<Message> e)
        {
            if (_isClosingOtherApplicationInstances)
            {
                return;
            }

            if(e.Value.Msg == _pmQuit && e.Value.WParam.ToInt32() != Process.GetCurrentProcess().Id)
            {
                Log.InfoFormat("Broadcasted quit message received, shutting down C-Series Input Listener with process id {0}.", Process.GetCurrentProcess().Id);
                Shutdown();
            }

            if (e.Value.Msg == _pmEyeTrackerRestartRequest )
            {
                if (_connectionWatchdog != null)
                {
                    _connectionWatchdog.PerformEyeTrackerRestart();
                }
            }
            else if (e.Value.Msg == MessageUtils.WM_QUERYENDSESSION)
            {
                // system is going for restart
                Log.Info("Computer is shutting down or restarting...");
                Shutdown();
            }                       
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Exit"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.ExitEventArgs"/> that contains the event data.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _applicationPowerMode = ApplicationPowerModes.Exit;

            try
            {
                DisconnectCxService();
                ShutdownBatteryMonitor();
               
            }
            catch (Exception ex)
            {
                Log.Warn("Tried to disconnect on exit but failed.", ex);
            }
            Log.Info("C-Series Input Listener closing.");
        }

        private static void DisconnectCxService()
        {
            if (CxApi.Instance.IsConnected)
            {
                                
                CxApi.Instance.Disconnect();
            }

            if (UtilityApi.Instance.IsConnected)
            {                
                UtilityApi.Instance.Disconnect();
            }
        }

        private void ShutdownBatteryMonitor()
        {
           
            if (_batteryMonitorManager != null)
            {
                _batteryMonitorManager.CancelAsync();
            }

            lock (BatteryMonitorLock)
            {
                if (_batteryFaultedNotificationTimer != null)
                {
                    _batteryFaultedNotificationTimer.Dispose();
                    _batteryFaultedNotificationTimer = null;
                }

                if (_batteryErrorNotifierWindow != null)
                {
                    _batteryErrorNotifierWindow.Close();
                    _batteryErrorNotifierWindow = null;
                }
            }            
        }

        private void PauseBatteryMonitor()
        {
            if (_batteryMonitorManager != null)
            {
                _batteryMonitorManager.Pause();
            }

            lock (BatteryMonitorLock)
            {
                // no notifications in pending sleep mode
                if (_batteryFaultedNotificationTimer != null)
                {
                    _batteryFaultedNotificationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                if (_batteryErrorNotifierWindow != null)
                {
                    _batteryErrorNotifierWindow.Close();
                    _batteryErrorNotifierWindow = null;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Typically gets called when resolution change is done.
        /// </summary>
        internal static void Restart()
        {
            if(!_isRestarting)
            {
                _isRestarting = true;

                var currentProcess = new Process();

                var processStartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);

                var arguments = string.Empty;

                var commandLineArguments = Environment.GetCommandLineArgs();

                for (var i = 1; i < commandLineArguments.Length; ++i)
                {
                    if (i > 1)
                    {
                        arguments += " ";
                    }
                    arguments += commandLineArguments[i];
                }

                processStartInfo.Arguments = arguments;

                currentProcess.StartInfo = processStartInfo;
                currentProcess.Start();
            }
        }
        #endregion

        #region Private methods


        /// <summary>
        /// Handle the unhandled exception from the Dispacter thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputListenerApp_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error("Unhandled exception", e.Exception);
            e.Handled = true;
        }        

        private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Log.InfoFormat("Power mode changed event: {0}", e.Mode);

            if (e.Mode == PowerModes.Suspend)
            {
                // Sleep mode
                _applicationPowerMode = ApplicationPowerModes.Suspend;
     
                PauseBatteryMonitor();
                DisconnectCxService();   
            }
            else if (e.Mode == PowerModes.Resume)
            {
                // Wake mode
                _applicationPowerMode = ApplicationPowerModes.Running;

                if (_switchInputListener != null)
                {
                    _switchInputListener.InitCxService();
                }

                if (_buttonInputListener != null)
                {
                    _buttonInputListener.InitCxService();
                }
              
                if (_batteryMonitorManager != null)
                {
                    _batteryMonitorManager.Resume();
                }
            }
        }
                 
        
        /// <summary>
        /// End potential other instances of this application.
        /// </summary>
        private void CloseAllOtherInstances()
        {
            // Flag the code as closing instances, so that we don't take actions on the received quit messages.
            _isClosingOtherApplicationInstances = true;

            try 
            {
                try 
                {

                    // Broadcast close command
                    MessageUtils.BroadcastCloseInstances("InputListenerApp.Quit");

                    // End windows forms application instances with the same process name
                    var currentProcess = Process.GetCurrentProcess();
                    var currentProcessId = currentProcess.Id;
                    var sessionId = currentProcess.SessionId;
                    var currentProcessName = currentProcess.ProcessName;
                    var runningCopies = Process.GetProcessesByName(currentProcessName);

                    foreach (var process in runningCopies)
                    {
                        try
                        {
                            if (process.SessionId == sessionId && process.Id != currentProcessId)
                            {
                                if (!process.WaitForExit(3000))
                                {
                                    Log.WarnFormat("Application with process id {0} didn't shut down in a timely fashion.", process.Id);
                                    if (Process.GetProcessesByName(currentProcessName).Length > 1)
                                    {
                                        Log.InfoFormat("Killing process id {0}.", process.Id);
                                        process.Kill();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Could not end process", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not broadcast quit message to other instances of this application.", ex);
                }
            }
            finally
            {                
                _isClosingOtherApplicationInstances = false;
            }
        }

        private static void AddRecoveryInService()
        {
            InputListener.WaitForServiceRunning();
            ServiceConnectUtils.ConnectUtilityApi();
            if (UtilityApi.Instance.IsConnected)
            {
                UtilityApi.Instance.AddSessionStayAliveApplication(Process.GetCurrentProcess().ProcessName, 
                    Assembly.GetExecutingAssembly().Location);
            }
        }        

        /// <summary>
        /// Load localized resources
        /// </summary>
        private void LoadLocalizedResources()
        {
            LocalizedResourceManager.ApplyResources(Resources);
        }

        /// <summary>
        /// Start the battery monitoring
        /// </summary>
        private void InitBatteryWatchdog()
        {
            try
            {
                // Create the UI scheduler - make sure that doesn't move tasks object call thread
                _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                // Create timer                  
                _batteryFaultedNotificationTimer = new System.Threading.Timer(UserNotificationTimerOnTick);

                // By default the timer is stopped
                _batteryFaultedNotificationTimer.Change(Timeout.Infinite, Timeout.Infinite);

                // Read from the app config the poll rates
                TimeSpan pollingRate = TimeSpan.Parse(System.Configuration.ConfigurationManager.AppSettings["PollingRate"]);
                TimeSpan averaingPeriod = TimeSpan.Parse(System.Configuration.ConfigurationManager.AppSettings["AveragingPerdiod"]);

                _batteryMonitorManager = new BatteryWatchdog.BatteryMonitorManager(pollingRate, averaingPeriod);
                _batteryMonitorManager.IsBatteryFaultedChanged += IsBatteryFaultedChangedHandler;

                bool allowDummyData;
                var result = Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["AllowBatteryDummyData"], out allowDummyData);
                SetupBatteryDummies(result && allowDummyData);

                _batteryMonitorManager.Start();
            }
            catch (Exception ex)
            {
                // catches all the exceptions, may point to something wrong with the battery hardware/driver
                Log.ErrorFormat(ex, "Could not start the battery watchdog");

                // Detach the event handler - we don't want to notify wrong messages
                if (_batteryMonitorManager != null)
                {
                    _batteryMonitorManager.IsBatteryFaultedChanged -= IsBatteryFaultedChangedHandler;                    
                }

                // Log the exception
                // Software continues operation
            }
        }

        private void SetupBatteryDummies(bool allowDummies)
        {
            if (!allowDummies)
            {
                return;
            }

            var  state = (Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power.PowerSupplyState)
                         Enum.Parse(typeof(Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power.PowerSupplyState), 
                         System.Configuration.ConfigurationManager.AppSettings["DummyPowerSupplyState"]);
            
            if (state != BatteryWatchdog.Power.PowerSupplyState.Unknown)
            {
                //no make shift dummy for power supply status.
                _dummyPowerSupplyStatusProvider = new BatteryWatchdog.DummyPowerSupplyStatusProvider(state);
                _batteryMonitorManager.PowerSupplyStatusProvider = _dummyPowerSupplyStatusProvider;
            }

            // or get it from the app settings (little bit longer rates) - this simulates real battery data
            // inboard battery
            var timelineFile = System.Configuration.ConfigurationManager.AppSettings["DummyBatteryOneDataFile"];
            var uniqueId = System.Configuration.ConfigurationManager.AppSettings["DummyBatteryOneUniqueId"];
            var capacity = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["DummyBatteryOneFullyChargedCapacityMAh"]);
            
            BatteryWatchdog.DummyBatteryStatusProvider fakeBattery;
            if (File.Exists(timelineFile) && !string.IsNullOrWhiteSpace(uniqueId))
            {
                fakeBattery = new BatteryWatchdog.DummyBatteryStatusProvider(timelineFile);
                _batteryMonitorManager.AddDummyBatteryStatusProviderToMonitor(uniqueId, fakeBattery, capacity);
            }

            // facelight battery
            timelineFile = System.Configuration.ConfigurationManager.AppSettings["DummyBatteryTwoDataFile"];
            uniqueId = System.Configuration.ConfigurationManager.AppSettings["DummyBatteryTwoUniqueId"];
            capacity = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["DummyBatteryTwoFullyChargedCapacityMAh"]);
            if (File.Exists(timelineFile) && !string.IsNullOrWhiteSpace(uniqueId))
            {
                fakeBattery = new BatteryWatchdog.DummyBatteryStatusProvider(timelineFile);
                _batteryMonitorManager.AddDummyBatteryStatusProviderToMonitor(uniqueId, fakeBattery, capacity);
            }            
        }

        /// <summary>
        /// Notification of a change in the battery faulted state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isBatteryFaultedChangedEventArgs"></param>
        void IsBatteryFaultedChangedHandler(object sender, BatteryWatchdog.IsBatteryFaultedChangedEventArgs isBatteryFaultedChangedEventArgs)
        {
            lock (BatteryMonitorLock)
            {
                //Should not allow notifications if its in standby or exit mode.
                if (_applicationPowerMode != ApplicationPowerModes.Running)
                {
                    return;
                }
                
                // Change the timer to fire only at CapacityConsumptionMismatch = true =>
                // start notifying instantaneously
                // Stop notifying (disable timer) on CapacityConsumptionMismatch == false
                _batteryFaultedNotificationTimer.Change(isBatteryFaultedChangedEventArgs.CapacityConsumptionMismatch ? 0 : Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// User notification's periodic timer tick. Raise notification every 40 seconds
        /// </summary>
        /// <param name="state"></param>
        private void UserNotificationTimerOnTick(object state)
        {
            lock (BatteryMonitorLock)
            {
                if (_applicationPowerMode != ApplicationPowerModes.Running)
                {
                    return;
                }

                Action notifyUserAction = () =>
                {
                    // Close the previous window
                    if (_batteryErrorNotifierWindow != null)
                    {
                        _batteryErrorNotifierWindow.Close();
                        _batteryErrorNotifierWindow = null;
                    }

                    _batteryErrorNotifierWindow = new ConnectionWatchdog.NotifierWindow();

                    //set message text and header from a resource - localized strings
                    _batteryErrorNotifierWindow.ChangeMessageByResource("BatteryWatchdog_ReinsertBatteriesMessage");
                    _batteryErrorNotifierWindow.ChangeHeaderByResource("BatteryWatchdog_Title");
                    _batteryErrorNotifierWindow.Show();

                    _batteryErrorNotifierWindow.Notify();
                };

                // Start a task to render the notification window
                // Don't allow the task to choose the thread to run on, preform on the UI thread
                var notifyUserTask = new Task(notifyUserAction);
                notifyUserTask.Start(_uiScheduler);
                
                // Change the timer to fire after 40 seconds
                if (_batteryFaultedNotificationTimer != null)
                {
                    _batteryFaultedNotificationTimer.Change(40000, Timeout.Infinite);
                }
            }
        }

        private void InitConnectionWatchdog()
        {
            _connectionWatchdog = new ConnectionWatchdogTray();
        }

        /// <summary>
        /// Setup logging
        /// </summary>
        private static void SetupLog()
        {
            try
            {
                Log.Configure("C-Series Input Listener");
            }
            catch { }
        }

        /// <summary>
        /// Setup input listeners
        /// </summary>
        private void SetupInputListeners()
        {
            try
            {
                _buttonInputListener = new ButtonInputListener();
                _switchInputListener = new SwitchInputListener();

                _buttonInputListener.Init();
                _switchInputListener.Init();
            }
            catch (Exception ex)
            {
                Log.Fatal("Could not setup input listeners.", ex);
            }
        }

        private void SetupMessageWindow()
        {
            _messageWindow = new MessageWindow();
            _messageWindow.Message += OnMessage;
            _pmQuit = MessageUtils.RegisterWindowMessage("InputListenerApp.Quit");
            _pmEyeTrackerRestartRequest = MessageUtils.RegisterWindowMessage("TecSDK.EyeTrackerRestartRequest");
        }        

        [STAThread]
        [DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            var app = new InputListenerApp();
            app.Run();
        }        
        #endregion
    }    
}
