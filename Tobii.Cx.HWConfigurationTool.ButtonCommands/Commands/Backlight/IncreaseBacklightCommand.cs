/*
 * Raises the LCD backlight by one enum step, stopping at _9, and logs the old and new levels; as
 * an HWCommand, all settings are stored right after this runs.
 */
using System;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight
{
    [Serializable]
    public class IncreaseBacklightCommand : HWCommand
    {
		public override void ExecuteHWCommand()
		{
			var oldLevel = CxApi.Instance.LcdBacklightLevel;
			var newLevel = oldLevel;

			// At _9 nothing is written and the log shows equal old and new levels; from _4 the
			// level written is _5.
			if (oldLevel != LcdBacklightLevel._9)
			{
				newLevel++;
				CxApi.Instance.LcdBacklightLevel = newLevel;
			}

			Log.InfoFormat("Executed commmand: {0}, old level: {1}, new level: {2}", Description, oldLevel, newLevel);
		}

        public override string Description
        {
            get { return GetTranslation("CommandDescription_IncreaseBacklight"); }
        }
    }
}
