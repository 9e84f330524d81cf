/*
 * Stores two per-user consent flags, mounted mode and speaker operation, in the local-machine
 * registry under one subkey per Windows user name, and sends them to the power board as fixed
 * integer codes. FindCurrentUser clears the current user and starts a timer. The timer callback
 * polls WMI every 500 ms until it finds a logged-on account other than the local system account,
 * then sends that user's stored flags to the board. Codes reported by the board become booleans
 * saved for the current user, and UpdatePowerBoard turns them back into codes or 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Tobii.Cx.Common;

namespace Tobii.Cx.Service.PowerBoard
{
	/// <summary>
	/// Settings related to safety that needs to be tied to a specific Windows user.
	/// </summary>
	public class PowerBoardSafetySettings
	{
		#region Constants

		/// <summary>
		/// This path is relative to HKEY_LOCAL_MACHINE. Each user name becomes a subkey below it,
		/// holding both flags and the time each one was switched on.
		/// </summary>
		private const string RegistrySubKey = @"Software\Tobii\C-Series\Safety";

		private const string MountedModeAllowValueName = "MountedModeAllow";
		private const string MountedModeAllowDateValueName = "MountedModeAllowDate";

		private const string SpeakerOperationAllowValueName = "SpeakerOperationAllow";
		private const string SpeakerOperationAllowDateValueName = "SpeakerOperationAllowDate";

		/// <summary>
		/// Only exactly this value counts as consent. Any other integer from the board is stored as
		/// false, and false is sent back as 0.
		/// </summary>
		internal const int MountedModeAllowValue = 281983;
		private const int SpeakerOperationAllowValue = 378458;

		#endregion

		#region Private variables

		/// <summary>
		/// Created without a schedule, so it does nothing until FindCurrentUser starts it.
		/// </summary>
		private readonly Timer _fetchInitialUsernameTimer;

		/// <summary>
		/// Built lazily. It holds upper-cased names to skip, with unused values, so matching
		/// ignores case.
		/// </summary>
		private Dictionary<string, string> _ignoreUsers;

		#endregion

		public PowerBoardSafetySettings(PowerBoard powerBoard)
		{
			PowerBoard = powerBoard;

			_fetchInitialUsernameTimer = new Timer(FetchInitialUsernameTimerElapsed);
		}

		/// <summary>
		/// Clearing CurrentUser first makes the callback do a fresh lookup, and a due time of 0
		/// fires the callback at once.
		/// </summary>
		public void FindCurrentUser()
		{
			CurrentUser = String.Empty;
			_fetchInitialUsernameTimer.Change(0, 500);
		}

		private Dictionary<string, string> IgnoreUsers
		{
			get
			{
				if (_ignoreUsers == null)
				{
					_ignoreUsers = new Dictionary<string, string>();

					// Adds the local system account only, after removing its domain prefix. For
					// example, NT AUTHORITY\SYSTEM becomes SYSTEM.
					var systemUser = ParseUsername(GetSystemUser());
					if (!String.IsNullOrEmpty(systemUser))
					{
						Log.DebugFormat("System user: {0}", systemUser );
						_ignoreUsers.Add( systemUser.ToUpper(), String.Empty );
					}
				}

				return _ignoreUsers;
			}
		}

		public PowerBoard PowerBoard { get; set; }

		public string CurrentUser { get; set; }

		/// <summary>
		/// Both consent properties act on CurrentUser, so they throw ArgumentException until the
		/// timer callback has found a user.
		/// </summary>
		public bool MountedModeAllow
		{
			get { return GetMountedModeAllow(CurrentUser); }
			set { SetMountedModeAllow(CurrentUser, value); }
		}

		public bool SpeakerOperationAllow
		{
			get { return GetSpeakerOperationAllow(CurrentUser); }
			set { SetSpeakerOperationAllow(CurrentUser, value); }
		}

		/// <summary>
		/// Runs on a thread-pool thread. An empty result means WMI failed or only ignored accounts
		/// were logged on.
		/// </summary>
		private void FetchInitialUsernameTimerElapsed(object sender)
		{
			// Stop the timer, we will start it again if we didn't find the name.
			_fetchInitialUsernameTimer.Change(Timeout.Infinite, Timeout.Infinite);

			// We don't want to overwrite if there is one available.
			if (String.IsNullOrEmpty(CurrentUser))
			{
				CurrentUser = GetLoggedOnUser();
				Log.InfoFormat("Current user: {0}", CurrentUser);
				if (!String.IsNullOrEmpty(CurrentUser))
				{
					UpdatePowerBoard();
				}
				else
				{
					// Start the timer again to retrieve the current user later.
					_fetchInitialUsernameTimer.Change(500, 500);
				}
			}
		}

		/// <summary>
		/// Turns the board's code into a boolean: 281983 gives true and anything else, such as 0,
		/// gives false. The result is written for CurrentUser.
		/// </summary>
		public void SetMountedModeAllow(int value)
		{
			MountedModeAllow = (value == MountedModeAllowValue);
		}

		public void SetSpeakerOperationAllow(int value)
		{
			SpeakerOperationAllow = (value == SpeakerOperationAllowValue);
		}

		/// <summary>
		/// Get value for mounted mode allow for the specified user.
		/// </summary>
		/// <param name="user">Username</param>
		/// <returns>True = allow , False = disallow</returns>
		public bool GetMountedModeAllow(string user)
		{
			if (String.IsNullOrEmpty(user)) {
				throw new ArgumentException("The parameter 'user' cannot be empty.");
			}

			bool result = false;

			var cSeriesKey = Registry.LocalMachine.OpenSubKey(RegistrySubKey);
			if (cSeriesKey != null)
			{
				var currentUserKey = cSeriesKey.OpenSubKey(user);
				if (currentUserKey != null)
				{
					var value = currentUserKey.GetValue(MountedModeAllowValueName);
					if (value != null)
					{
						// SetValue stores a bool as text, so the strings written by the setters
						// are parsed back by Convert.ToBoolean here.
						result = Convert.ToBoolean(value);
					}
					currentUserKey.Close();
				}
				cSeriesKey.Close();
			}
			
			return result;
		}

		/// <summary>
		/// Sets value for mounted mode allow for the specified user.
		/// </summary>
		/// <param name="user">Username</param>
		/// <param name="allow">True = allow , False = disallow</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void SetMountedModeAllow(string user, bool allow)
		{
			if (String.IsNullOrEmpty(user))
			{
				throw new ArgumentException("The parameter 'user' cannot be empty.");
			}

			// CreateSubKey opens the key or creates it, so the first write for a new user creates
			// both registry levels.
			var cSeriesKey = Registry.LocalMachine.CreateSubKey(RegistrySubKey);
			if ( cSeriesKey != null )
			{
				var currentUserKey = cSeriesKey.CreateSubKey(user);
				if (currentUserKey != null)
				{
					var oldAllow = currentUserKey.GetValue(MountedModeAllowValueName);
					bool oldAllowBool = false;
					if (oldAllow != null)
					{
						oldAllowBool = Convert.ToBoolean(oldAllow);
					}

					// Writing only on change means the timestamp marks when consent was switched
					// on. Switching it off leaves the earlier timestamp in place.
					if ( oldAllowBool != allow )
					{
						currentUserKey.SetValue(MountedModeAllowValueName, allow);

						// Store the time for when we allowed this by consent.
						if (allow)
						{
							currentUserKey.SetValue(MountedModeAllowDateValueName, DateTime.Now);
						}
					}
					currentUserKey.Close();
				}
				cSeriesKey.Close();
			}
		}

		/// <summary>
		/// Get value for speaker operation allow for the specified user.
		/// </summary>
		/// <param name="user">Username</param>
		/// <returns>True = allow , False = disallow</returns>
		public bool GetSpeakerOperationAllow(string user)
		{
			if (String.IsNullOrEmpty(user)) {
				throw new ArgumentException("The parameter 'user' cannot be empty.");
			}

			bool result = false;

			var cSeriesKey = Registry.LocalMachine.OpenSubKey(RegistrySubKey);
			if (cSeriesKey != null)
			{
				var currentUserKey = cSeriesKey.OpenSubKey(user);
				if (currentUserKey != null)
				{
					var value = currentUserKey.GetValue(SpeakerOperationAllowValueName);
					if (value != null)
					{
						result = Convert.ToBoolean(value);
					}
					currentUserKey.Close();
				}
				cSeriesKey.Close();
			}
			
			return result;
		}

		/// <summary>
		/// Sets value for speaker operation allow for the specified user.
		/// </summary>
		/// <param name="user">Username</param>
		/// <param name="allow">True = allow , False = disallow</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void SetSpeakerOperationAllow(string user, bool allow)
		{
			if (String.IsNullOrEmpty(user))
			{
				throw new ArgumentException("The parameter 'user' cannot be empty.");
			}

			var cSeriesKey = Registry.LocalMachine.CreateSubKey(RegistrySubKey);
			if ( cSeriesKey != null )
			{
				var currentUserKey = cSeriesKey.CreateSubKey(user);
				if (currentUserKey != null)
				{
					var oldAllow = currentUserKey.GetValue(SpeakerOperationAllowValueName);
					bool oldAllowBool = false;
					if (oldAllow != null)
					{
						oldAllowBool = Convert.ToBoolean(oldAllow);
					}

					// As with mounted mode, the date is stored only when the flag changes from not
					// allowed to allowed.
					if ( oldAllowBool != allow )
					{
						currentUserKey.SetValue(SpeakerOperationAllowValueName, allow);
						
						// Store the time for when we allowed this by consent.
						if (allow)
						{
							currentUserKey.SetValue(SpeakerOperationAllowDateValueName, DateTime.Now);
						}	
					}
					currentUserKey.Close();
				}
				cSeriesKey.Close();
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "We want to check if the PowerBoard is open.")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to log all exceptions.")]
		public void UpdatePowerBoard()
		{
			UpdatePowerBoard( CurrentUser );
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "We want to check if the PowerBoard is open.")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to log all exceptions.")]
		public void UpdatePowerBoard(string user)
		{
			if (String.IsNullOrEmpty(user)) {
				throw new ArgumentException("The parameter 'user' cannot be empty.");
			}

			// Check if we have a PowerBoard
			if (PowerBoard != null)
			{
				PowerBoard.SetMountedModeAllow( GetMountedModeAllow( user ) ? MountedModeAllowValue : 0 );
				PowerBoard.SetSpeakerOperationAllow( GetSpeakerOperationAllow(user) ? SpeakerOperationAllowValue : 0 );
			}
		}

		/// <summary>
		/// Returns the first user name from WMI that is not ignored, with the domain removed. It
		/// returns an empty string when there is no such name or WMI fails, and that empty result
		/// makes the timer callback retry.
		/// </summary>
		private string GetLoggedOnUser()
		{
			string username = String.Empty;

			ManagementObjectCollection computerSystems;
			
			try
			{
				var searcher = new ManagementObjectSearcher( "select * from Win32_ComputerSystem" );
				computerSystems = searcher.Get();
				searcher.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warn("Failed to query WMI to get logged on user. Ignoring the error and retrying", ex);
				return String.Empty;
			}

			try
			{
				foreach (ManagementObject computerSystem in computerSystems)
				{
					if ( computerSystem["username"] != null )
					{
						username = ParseUsername( computerSystem["username"].ToString() );
						if (!IgnoreUsers.ContainsKey(username.ToUpper()))
						{
							// We found one that was not in the ignore list.
							break;
						}
						// Clearing an ignored name means that when only ignored accounts are
						// logged on, the method returns empty instead of, for example, SYSTEM.
						username = String.Empty;
					}
				}
			}
			catch (ManagementException ex)
			{
				Log.Error("Failed to get current logged on user, repairing corrupt WMI might solve this problem.", ex);
				// Like the query failure above, an empty name lets the timer callback retry later.
				return String.Empty;
			}
			finally
			{
				// Runs on both the success and ManagementException paths, so the collection is
				// disposed before either return.
				computerSystems.Dispose();
			}
			
			return username;
		}

		private static string ParseUsername(string username)
		{
			if (username == null) throw new ArgumentNullException("username");

			string result = username;

			// Extract the username part
			var index = result.IndexOf("\\");
			if (index > -1 && result.Length > index+1)
			{
				result = result.Substring(index+1, result.Length-index-1);
			}
			return result;
		}

		/// <summary>
		/// Resolving the well-known LocalSystem SID gives the account name Windows actually uses,
		/// so the ignore entry matches whatever name WMI reports for that account.
		/// </summary>
		private static string GetSystemUser()
		{
			var systemAccount = new SecurityIdentifier( WellKnownSidType.LocalSystemSid, null );
			var systemAccountName = (NTAccount)systemAccount.Translate(typeof(NTAccount)); 

			return systemAccountName.Value;
		}
	}
}
