/*
 * Toggles Bluetooth by writing the inverse of the current CxApi BlueToothEnabled value; HWCommand
 * then stores all settings and only logs a failure to store them.
 */
using System;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless
{
	[Serializable]
	public class ToggleBluetoothCommand : HWCommand
	{
		public override void ExecuteHWCommand()
		{
			CxApi.Instance.BlueToothEnabled = !CxApi.Instance.BlueToothEnabled;
			
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_ToggleBluetooth"); }
		}
	}
}
