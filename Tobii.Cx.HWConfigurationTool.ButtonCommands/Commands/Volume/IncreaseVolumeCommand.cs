/*
 * Requests a mixer volume 5.0 higher on each run, so 45 when the level reads 40. Unlike HWCommand
 * subclasses, no StoreAllSettings call follows.
 */
using System;
using Tobii.Cx.Common.Audio;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume
{
	[Serializable]
	public class IncreaseVolumeCommand : Command
	{
		public override void ExecuteCommand()
		{
			IMixer mixer = Mixer.Create();
			mixer.VolumeLevel += 5.0f;
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_IncreaseVolume"); }
		}
	}
}
