/*
 * Starts eye-tracker calibration after EyeTrackingCommand has started and initialized the SDK.
 */
using System;
using Tobii.Cx.TecSDK.Common;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking
{
	[Serializable]
	public class DoCalibrationCommand : EyeTrackingCommand
	{
		public override void ExecuteEyeTrackingCommand()
		{
			ITecSdk tecSdk = TecSdkHelper.TecSdk;

			// TecSdkHelper.TecSdk is read again here; when it is null, the command quietly does
			// nothing.
			if (tecSdk != null)
			{
				tecSdk.DoCalibration();
			}
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_DoCalibration"); }
		}
	}
}
