/*
 * Toggles eye-tracking pause after EyeTrackingCommand has started and initialized the SDK.
 */
using System;
using Tobii.Cx.TecSDK.Common;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking
{
	[Serializable]
	public class TogglePauseCommand : EyeTrackingCommand
	{
		public override void ExecuteEyeTrackingCommand()
		{
			ITecSdk tecSdk = TecSdkHelper.TecSdk;

			// TecSdkHelper.TecSdk is read again here; when it is null, the command quietly does
			// nothing.
			if (tecSdk != null)
			{
				tecSdk.TogglePause();
			}
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_TogglePauseEyeTracking"); }
		}
	}
}
