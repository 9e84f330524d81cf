/*
 * Declares the operations an SDK wrapper exposes: initialization by application name, shutdown,
 * state queries and toggle commands.
 */
namespace Tobii.Cx.TecSDK.Common
{
	public interface ITecSdk
	{
		bool IsInitialized
		{
			get;
		}
		bool IsConnectedToTracker
		{
			get;
		}
		bool IsPubliclyVisible
		{
			get;
			set;
		}
		bool Init(string applicationName);
		void Close();
		void StartServerProcess();
		void TogglePause();
		void DoCalibration();
		void ToggleTrackStatus();
	}
}
