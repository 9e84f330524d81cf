/*
 * Switches the touch screen between enabled and disabled by reading its TouchScreenEnabled state
 * and writing the opposite; as an HWCommand, all settings are stored afterwards.
 */
using System;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.TouchScreen;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.TouchScreen
{
    [Serializable]
    public class ToggleTouchScreenEnabledCommand : HWCommand
    {
		public override void ExecuteHWCommand()
        {
            // A new TouchScreen object is made for each press and is disposed as soon as the
            // toggle has been written.
            using (var touchScreen = new Utils.TouchScreen.TouchScreen())
            {
                touchScreen.TouchScreenEnabled = !touchScreen.TouchScreenEnabled;
            }
        }


        public override string Description
        {
            get { return GetTranslation("CommandDescription_ToggleTouchScreenEnabled"); }
        }

        
    }
}
