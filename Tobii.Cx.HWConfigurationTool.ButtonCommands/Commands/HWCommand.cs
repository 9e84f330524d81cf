using System;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands
{
	/// <summary>
	/// An abstract class to be used for all commands affecting the 
	/// hardware platform. These commands should handle device disconnects 
	/// and other possible backend erros.
	/// </summary>
	[Serializable]
	public abstract class HWCommand : Command
	{
		/// <summary>
		/// The hardware change runs first and the settings are stored after it, so the new state
		/// persists. A failure to store is logged and not rethrown, while a failure in
		/// ExecuteHWCommand propagates.
		/// </summary>
		public override void ExecuteCommand()
		{
			ExecuteHWCommand();
			try
			{
				CxApi.Instance.StoreAllSettings();
			}
			catch (System.Exception e)
			{
				Log.Error("Failed to store all settings while executing command.", e);
			}
		}

		public abstract void ExecuteHWCommand();
	}
}
