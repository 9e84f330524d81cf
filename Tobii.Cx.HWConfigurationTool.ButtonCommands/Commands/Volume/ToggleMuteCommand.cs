/*
 * Inverts the mute state of a newly created mixer on each run by reading IsMuted and writing its
 * opposite, with no StoreAllSettings call afterwards.
 */
using System;
using Tobii.Cx.Common.Audio;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume
{
	[Serializable]
	public class ToggleMuteCommand : Command
	{
		public override void ExecuteCommand()
		{
			IMixer mixer = Mixer.Create();
			mixer.IsMuted = !mixer.IsMuted;
		}

		public override string Description
		{
			get { return GetTranslation("CommandDescription_ToggleMute"); } 
		}
	}
}
