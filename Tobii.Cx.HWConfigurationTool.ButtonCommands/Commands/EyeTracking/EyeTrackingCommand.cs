/*
 * Prepares the eye-tracking SDK by starting its server process, initializing it and setting it not
 * publicly visible, then hands off to the subclass step.
 */
using System;
using Tobii.Cx.TecSDK.Common;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking
{
	[Serializable]
	public abstract class EyeTrackingCommand : Command
	{
		public override void ExecuteCommand()
		{
			ITecSdk tecSdk = TecSdkHelper.TecSdk;

			if (tecSdk != null)
			{
				tecSdk.StartServerProcess();
				tecSdk.Init("InputListener");
				tecSdk.IsPubliclyVisible = false;
			}

			// This runs even when the SDK was null, so each subclass checks for null itself.
			ExecuteEyeTrackingCommand();
		}

		public abstract void ExecuteEyeTrackingCommand();
	}
}
