/*
 * Holds one process-wide license set, rebuilt from the current serial number whenever a .tlc file
 * in the license folder changes, a serial number arrives, a license is added or a trial starts.
 * All query methods read that set under _lockObj and give zero, false or null while no serial
 * number is known. Every rebuild queues a change notification for clients subscribed through their
 * WCF callback channels, then switches off powerboard features whose hardware flag is not
 * licensed. The static constructor creates the folders and starts the file watcher before any
 * instance or static member is used.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Service.PowerBoard;

namespace Tobii.Cx.Service
{
    /// <summary>
    /// Licensing API implementation
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    // ReSharper disable once InconsistentNaming
    public class CxLicensingApi : ICxLicensingApi
        {
        /// <summary>
        /// Null until a non-empty serial number has been set; RefreshLicenses replaces it with a
        /// new instance each time rather than updating it in place.
        /// </summary>
        protected static Licenses _licenses;
        /// <summary>
        /// One watcher for the whole process, configured once by SetUpFileEvents from the static
        /// constructor.
        /// </summary>
        protected static FileSystemWatcher _fileWatcher = new FileSystemWatcher();
        /// <summary>
        /// Empty means no serial number received yet, in which case RefreshLicenses sets _licenses
        /// to null.
        /// </summary>
        protected static string _serialNo = string.Empty;
        /// <summary>
        /// Shared by all service instances; guarded by locking the list itself, not _lockObj.
        /// </summary>
        internal static readonly List<ICxLicensingCallBack> _eventListeners = new List<ICxLicensingCallBack>();
        protected static object _lockObj = new object();

        /// <summary>
        /// Initialized static properties
        /// </summary>
		static CxLicensingApi()
        {
            // Runs once, before the first use of the type, so the license folder and its Log
            // subfolder exist and watching is active before any request is handled.
            SetUpFileEvents();
        }

        public bool ApplicationEnabled(LicApplicationFlags which)
        {
            return LicenseApplicationEnabled(which);
        }

        public bool DeviceEnabled(LicHardwareFlags which)
        {
            return LicenseDeviceEnabled(which);
        }

        public LicApplicationFlags EnabledApplications()
        {
            return LicensedApplications();
        }

        public LicHardwareFlags EnabledDevices()
        {
            return LicensedHardware();
        }

        public List<LicenseListData> GetLicenseData()
        {
            return LicenseGetLicenseData();
        }

        /// <summary>
        /// Add license
        /// </summary>
        /// <param name="license">The license that should be added</param>
        /// <returns>True on success</returns>
        public bool AddLicense(string license)
        {
            Log.Debug("AddLicense");
            return LicenseAddLicense(license);
        }

        public void Refresh()
        {
            RefreshLicenses();
        }

        /// <summary>
        /// Subscription from the client interface 
        /// </summary>
		public void Subscribe()
		{
			lock (_eventListeners)
			{
				// The callback channel identifies the calling client, so a second Subscribe from
				// the same client is ignored by the Contains check.
				var Listener = OperationContext.Current.GetCallbackChannel<ICxLicensingCallBack>();
				if (_eventListeners.Contains(Listener) == false)
				{
					// The logged count is the number before this listener is added.
					Log.DebugFormat("Subscribe: add listener, count: {0}", _eventListeners.Count);
					_eventListeners.Add(Listener);
				}
			}
		}

        /// <summary>
        /// Unsubscribe from the client interface
        /// </summary>
		public void UnSubscribe()
		{
			lock (_eventListeners)
			{
				var Listener = OperationContext.Current.GetCallbackChannel<ICxLicensingCallBack>();
				if (_eventListeners.Contains(Listener))
				{
					// The logged count is the number before this listener is removed.
					Log.DebugFormat("UnSubscribe: remove listener, count: {0}", _eventListeners.Count);
					_eventListeners.Remove(Listener);
				}
			}
		}

		// event handling from callbacks
		private delegate void OnFireEventDelegate(LicenseEventArgs eventData);

        public static void FireLicenseChangedEvent(LicenseEventArgs eventData)
        {
			// we need to treat the event in a different thread to keep things moving smoothly
			// otherwise the client side that we are 'callbacking' to will lock. 
			OnFireEventDelegate eventDelegate = OnFireLicenseChangedEvent;
			// BeginInvoke queues delivery on a thread-pool thread, so the caller returns without
			// waiting for any client.
			eventDelegate.BeginInvoke(eventData, null, null);
		}

		/// <summary>
		/// Responds to event messages from callbacks. Run on dedicated thread
		/// </summary>
		public static void OnFireLicenseChangedEvent(LicenseEventArgs eventData)
		{
			lock (_eventListeners)
			{
				Log.DebugFormat("OnFireLicenseChangedEvent: {0} listeners count: {1}", eventData.licEvent, _eventListeners.Count);
				// Failed listeners are collected and removed after the loop because removing from
				// a List during foreach throws InvalidOperationException.
				var ListToRemove = new List<ICxLicensingCallBack>();
				foreach (var Listener in _eventListeners)
				{
					try
					{
						// Each client is called in turn while the list lock is held, so Subscribe
						// and UnSubscribe wait until every listener has been served.
						Listener.LicenseChanged(eventData);
					}
					catch (Exception exception)
					{
						Log.Warn("FireLicenseChangedEvent: Failed to send event to a listener: " + Listener, exception);
						// A listener that throws once is dropped and receives no further events
						// unless it subscribes again.
						ListToRemove.Add(Listener);
					}
				}
				foreach (var Listener in ListToRemove)
				{
					_eventListeners.Remove(Listener);
				}
			}
		}

        public static LicApplicationFlags LicensedApplications()
        {
            // Zero means no application flags; it is what callers get while no licenses are
            // loaded.
            LicApplicationFlags retVal = 0;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    retVal = _licenses.LicensedApplications;
                }
            }

            return retVal;
        }


        public static LicHardwareFlags LicensedHardware()
        {
            LicHardwareFlags retVal = 0;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    retVal = _licenses.LicensedHardware;
                }
            }

            return retVal;
        }


        public static bool LicenseApplicationEnabled(LicApplicationFlags which)
        {
            bool retVal = false;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    // True only when every requested bit is licensed: asking for A|B with only A
                    // licensed gives false, and asking for 0 gives true whenever licenses are
                    // loaded.
                    retVal = (_licenses.LicensedApplications & which) == which;
                }
            }

            return retVal;
        }


        public static bool LicenseDeviceEnabled(LicHardwareFlags which)
        {
            bool retVal = false;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    // Same all-bits rule as for applications; RefreshLicenses relies on it to
                    // decide which powerboard features to switch off.
                    retVal = (_licenses.LicensedHardware & which) == which;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Indicates if the trial period was started before
        /// </summary>
        /// <returns>True if the trial period was started before</returns>
        public bool HasTried()
        {
            bool hasTried = false;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    hasTried = _licenses.HasTried;
                }
            }

            return hasTried;
        }

        /// <summary>
        /// Indicates if trial period is currently running
        /// </summary>
        /// <returns>True if trial period is running</returns>
        public bool IsTrying()
        {
            bool isTrying = false;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    isTrying = _licenses.IsTrying;
                }
            }

            return isTrying;
        }

        /// <summary>
        /// Returns the time left for the trial period
        /// </summary>
        /// <returns>The time left for the trial period</returns>
        public int TrialTimeLeft()
        {
            int timeLeft = 0;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    timeLeft = _licenses.TrialTimeLeft;
                }
            }

            return timeLeft;
        }

        /// <summary>
        /// Starts the trial period
        /// </summary>
        /// <returns>True if the trial period succesfully started</returns>
        public bool StartTrial()
        {
            bool result = false;

            lock (_lockObj)
            {
                if (_licenses != null)
                {
                    // The trial is started under the lock; the refresh below runs after the lock
                    // is released and rebuilds the set from the serial number.
                    result = _licenses.StartTrial();
                }
            }

            // Rebuilds the license set and notifies clients even when the trial did not start or
            // no licenses were loaded.
            RefreshLicenses();

            return result;
        }


        /// <summary>
        /// Returns information on all installed licenses
        /// </summary>
        /// <returns>List of license information</returns>
        private static List<LicenseListData> LicenseGetLicenseData()
        {
            // Null, not an empty list, is returned when no licenses are loaded.
            List<LicenseListData> retVal = null;
            if (_licenses != null)
            {
                retVal = _licenses.GetLicenseData();
            }
            return retVal;
        }


        //Add a new license
        //@param license License code to add
        //@return True if succes
        public static bool LicenseAddLicense(string license)
        {
            bool result;
            lock (_lockObj)
            {
                // _licenses is used without a null check, so this expects a serial number to have
                // been set already.
                result = _licenses.AddLicense(license);
            }
            // Runs after the lock is released; rebuilds the license set, notifies listeners and
            // applies powerboard restrictions.
            RefreshLicenses();
            return result;
        }


        protected static void SetUpFileEvents()
        {
            // The folder is created if absent, because FileSystemWatcher.Path cannot be set to a
            // directory that does not exist.
            if (!Directory.Exists(Licenses.LicenseFileFolder))
            {
                Directory.CreateDirectory(Licenses.LicenseFileFolder);
            }
            if (!Directory.Exists(Licenses.LicenseFileFolder + "\\Log"))
            {
                Directory.CreateDirectory(Licenses.LicenseFileFolder + "\\Log");
            }

            _fileWatcher.Path = Licenses.LicenseFileFolder;
            // Only .tlc files are watched; a single write can raise several Changed events, and
            // each one causes a full rebuild and notification.
            _fileWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.CreationTime;
            _fileWatcher.Filter = "*.tlc";
            _fileWatcher.Changed += OnFileChanged;
            _fileWatcher.Created += OnFileChanged;
            _fileWatcher.Deleted += OnFileChanged;
            // Renames use a separate handler only because RenamedEventArgs needs its own
            // signature; both handlers just refresh.
            _fileWatcher.Renamed += OnFileRenamed;
            _fileWatcher.EnableRaisingEvents = true;
        }

        protected static void OnFileChanged(object sender, FileSystemEventArgs evt)
        {
            RefreshLicenses();
        }

        protected static void OnFileRenamed(object sender, RenamedEventArgs evt)
        {
            RefreshLicenses();
        }


        /// <summary>
        /// Serial number has changed delegate
        /// </summary>
        public static string OnSerialNumberChanged(object sender, PowerBoardEventArgs args)
        {
            // The cast throws InvalidCastException if args is not a TextEventArgs.
            var textargs = (TextEventArgs)args;
            if (textargs.Success)
            {
                OnSerialNumberChanged(textargs.Text);
            }

            // Returns the serial number in effect afterwards, which is the previous one when the
            // powerboard reported failure.
            return _serialNo;
        }


        /// <summary>
        /// Serial number has changed delegate
        /// </summary>
        public static void OnSerialNumberChanged(string serialNumber)
        {
            // Any string, including an empty one, is stored; an empty value makes the refresh
            // unload all licenses.
            _serialNo = serialNumber;
            RefreshLicenses();
        }

        /// <summary>
        /// Refreshes the loaded licenses for the currently loaded
        /// serial number
        /// </summary>
        private static void RefreshLicenses()
        {
            lock (_lockObj)
            {
                if (_serialNo != string.Empty)
                {
                    // A new Licenses object is built from the serial number on every refresh; the
                    // previous instance is simply replaced.
                    _licenses = new Licenses(_serialNo);
                }
                else
                {
                    // With no serial number every query reports nothing licensed, so every feature
                    // below is switched off.
                    _licenses = null;
                }
            }

            // Send an event with license data
            FireLicenseChangedEvent(new LicenseEventArgs { licEvent = LicensingEvent.event_LicenseChanged });

            // Disable unlicensed features at powerboard
            var powerboard = new CxPowerBoardApi();

            // Disable 3G
            if (!LicenseDeviceEnabled(LicHardwareFlags.lic_HYB01))
            {
                // Features are only ever switched off here; gaining a license does not switch a
                // feature back on.
                powerboard.SetGsmEnabled(false, true);
            }

            // Disable WLAN
            if (!LicenseDeviceEnabled(LicHardwareFlags.lic_BVT01))
            {
                powerboard.SetWLanRfEnabled(false, true);
            }

            // Disable TIRA
            if (!LicenseDeviceEnabled(LicHardwareFlags.lic_TIR))
            {
                powerboard.SetTiraEnabled(false, true);
            }

            // Disable Bluetooth
            if (!LicenseDeviceEnabled(LicHardwareFlags.lic_BLU))
            {
                powerboard.SetBlueToothEnabled(false, true);
            }
        }

    }
}
