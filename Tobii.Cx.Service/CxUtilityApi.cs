/*
 * Provides a WCF service that returns the executing assembly's version and records session
 * stay-alive applications, by name and executable path, in
 * ServiceLogic.SessionStayAliveApplications. Registering an application starts the shared polling
 * timer when the dictionary was empty and then notifies clients subscribed through their callback
 * channels. Notifications are queued on a thread-pool thread and delivered under a lock on the
 * static listener list, and any client whose callback throws is dropped from that list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Tobii.Cx.Common;

namespace Tobii.Cx.Service
{
    /// <summary>
    /// Reentrant concurrency lets an operation call back into clients without deadlocking on its
    /// own instance.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    // ReSharper disable once InconsistentNaming
	public class CxUtilityApi : ICxUtilityApi
	{
        #region Interface ICxUtilityApi

        /// <summary>
        /// Returns the ASR version
        /// </summary>
        /// <returns>A text containing the ASR version</returns>
        public string ServerVersion()
		{
		    var version = string.Empty;

		    try
		    {
		        // The version comes from assembly metadata as a four-part string; on any exception
		        // the empty string is returned instead.
		        version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		    }
		    catch (Exception exception)
		    {
		        Log.Error("ServerVersion: Exception:", exception);
            }

		    return version;
		}

		/// <summary>
		/// Add a session stay alive application
		/// </summary>
		/// <param name="applicationName">The name of the application</param>
		/// <param name="executablePath">The path to the file</param>
		public void AddSessionStayAliveApplication(string applicationName, string executablePath)
		{
			// The service needs to exists to allow starting of the application
			if (ServiceLogic.SessionStayAliveApplications != null)
			{
				// For a name already registered only the path is replaced, and the timer is left
				// as it is.
				if (ServiceLogic.SessionStayAliveApplications.ContainsKey(applicationName))
				{
					Log.InfoFormat("Updating {0} for recovery observing, path {1}.", applicationName, executablePath);
					ServiceLogic.SessionStayAliveApplications[applicationName] = executablePath;
				}
				else
				{
					// Only the first entry starts the timer, with a 60000 ms first delay and a
					// 60000 ms period; later additions leave its schedule alone.
					if (ServiceLogic.SessionStayAliveApplications.Count == 0)
					{
						// First message launch timer for polling main windows
						ServiceLogic.SessionStayAliveApplicationsTimer.Change(60000,60000);
					}
					Log.InfoFormat("Adding {0} for recovery observing, path {1}.", applicationName, executablePath);

					if (!ServiceLogic.SessionStayAliveApplications.ContainsKey(applicationName))
					{
						ServiceLogic.SessionStayAliveApplications.Add(applicationName, executablePath);
					}
					else
					{
						ServiceLogic.SessionStayAliveApplications[applicationName] = executablePath;
					}
				}

				// Fires for both updates and additions; if the dictionary is null nothing is
				// stored and no event fires.
				FireAddSessionStayAliveApplicationChangedEvent(new EventArgs());
			}
		}

		/// <summary>
		/// Subscription from the client interface 
		/// </summary>
		public void Subscribe()
		{
			lock (_eventListeners)
			{
				// The callback channel identifies the calling client, so repeated Subscribe calls
				// add it only once.
				var Listener = OperationContext.Current.GetCallbackChannel<ICxUtilityCallBack>();
				if (_eventListeners.Contains(Listener) == false)
				{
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
				var Listener = OperationContext.Current.GetCallbackChannel<ICxUtilityCallBack>();
				if (_eventListeners.Contains(Listener))
				{
					Log.DebugFormat("UnSubscribe: remove listener, count: {0}", _eventListeners.Count);
					_eventListeners.Remove(Listener);
				}
			}
		}
        #endregion

        #region Callback interface

        /// <summary>
        /// Static, so all service instances share one listener list; locking the list itself
        /// serialises subscription changes and notification delivery.
        /// </summary>
        internal static readonly List<ICxUtilityCallBack> _eventListeners = new List<ICxUtilityCallBack>();


		// event handling from callbacks
		private delegate void OnFireAddSessionStayAliveApplicationChangedEventDelegate(EventArgs eventData);

		/// <summary>
		/// Fire an application changed event
		/// </summary>
		public static void FireAddSessionStayAliveApplicationChangedEvent(EventArgs eventData)
		{
			// we need to treat the event in a different thread to keep things moving smoothly
			// otherwise the client side that we are 'callbacking' to will lock. 
			OnFireAddSessionStayAliveApplicationChangedEventDelegate eventDelegate = OnFireAddSessionStayAliveApplicationChangedEvent;
			// BeginInvoke queues delivery on a thread-pool thread so the requesting call returns
			// without waiting for clients.
			eventDelegate.BeginInvoke(eventData, null, null);
		}

		/// <summary>
		/// Fire an application changed event
		/// </summary>
		public static void OnFireAddSessionStayAliveApplicationChangedEvent(EventArgs eventData)
		{
			lock (_eventListeners)
			{
				Log.DebugFormat("OnFireAddSessionStayAliveApplicationChangedEvent, listeners count: {0}", _eventListeners.Count);
				// Removals are deferred until after enumeration because changing the list inside
				// foreach throws InvalidOperationException.
				var ListToRemove = new List<ICxUtilityCallBack>();
				foreach (var Listener in _eventListeners)
				{
					try
					{
						// Clients are called one at a time while the lock is held, so one slow
						// client delays the others.
						Listener.SessionStayAliveApplicationChanged(eventData);
					}
					catch (Exception exception)
					{
						Log.Warn("OnFireAddSessionStayAliveApplicationChangedEvent: Failed to send event to a listener: " + Listener, exception);
						ListToRemove.Add(Listener);
					}
				}
				foreach (var Listener in ListToRemove)
				{
					_eventListeners.Remove(Listener);
				}
			}
		}
		#endregion
	}
}
