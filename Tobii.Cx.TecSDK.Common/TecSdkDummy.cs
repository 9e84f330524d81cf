/*
 * Implements the interface as a no-op: state queries and Init always return false, and every
 * command does nothing.
 */
namespace Tobii.Cx.TecSDK.Common
{
	public sealed class TecSdkDummy : ITecSdk
	{
		public bool IsInitialized
		{
			get
			{
				return false;
			}
		}
		public bool IsConnectedToTracker
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// The only stored state here: it keeps whatever is set, defaulting to false.
		/// </summary>
		public bool IsPubliclyVisible
		{
			get;
			set;
		}
		public bool Init(string applicationName)
		{
			return false;
		}
		public void Close()
		{
		}
		public void StartServerProcess()
		{
		}
		public void TogglePause()
		{
		}
		public void DoCalibration()
		{
		}
		public void ToggleTrackStatus()
		{
		}
	}
}
