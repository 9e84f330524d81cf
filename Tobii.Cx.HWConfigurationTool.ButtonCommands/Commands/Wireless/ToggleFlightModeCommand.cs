/*
 * Toggles flight mode by writing the inverse of the current CxApi FlightMode value; HWCommand then
 * stores all settings and only logs a failure to store them.
 */
using System;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless
{
	[Serializable]
	public class ToggleFlightModeCommand : HWCommand
	{
		public override void ExecuteHWCommand()
		{
			CxApi.Instance.FlightMode = !CxApi.Instance.FlightMode;
			
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_ToggleFlightMode"); }
		}
	}
}
