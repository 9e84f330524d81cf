/*
 * Writes the inverse of the current CxApi GsmEnabled value; HWCommand then stores all settings and
 * only logs a failure to store them.
 */
using System;
using Tobii.Cx.Client;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless
{
	[Serializable]
	public class ToggleGSMCommand : HWCommand
	{
		public override void ExecuteHWCommand()
		{
			CxApi.Instance.GsmEnabled = !CxApi.Instance.GsmEnabled;
			
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_ToggleGsm"); }
		}
	}
}
