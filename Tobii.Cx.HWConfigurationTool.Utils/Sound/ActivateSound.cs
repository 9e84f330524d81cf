using System;
using System.IO;
using System.Media;
using System.Reflection;
using System.Windows;

namespace Tobii.Cx.HWConfigurationTool.Utils.Sound
{
    /// <summary>
    /// Plays the Activate.wav resource that is embedded in this assembly.
    /// </summary>
    public static class ActivateSound
    {
        private static SoundPlayer _soundPlayer;

        public static void Play()
        {
            // PlaySync blocks the calling thread until the sound has finished. If the resource is
            // missing, the call returns without playing anything.
            // The player is cached for the next call, so it is not disposed here.
            var soundPlayer = SoundPlayer;
            if (soundPlayer != null)
                soundPlayer.PlaySync();
        }

        private static SoundPlayer SoundPlayer
        {
            get
            {
                // Built lazily. If the resource stream is not found, the field stays null and the
                // lookup is repeated on the next call.
                if (_soundPlayer == null)
                {
                    // The pack URI names this assembly, so Activate.wav must be compiled into it
                    // as a resource under Resources.
                    var uriString = string.Format("pack://application:,,,/{0};component/Resources/Activate.wav", Assembly.GetExecutingAssembly().GetName().Name);
                    var uri = new Uri(uriString);
                    var resourceInfo = Application.GetResourceStream(uri);
                    if (resourceInfo != null)
                        _soundPlayer = new SoundPlayer(resourceInfo.Stream);
                }
                return _soundPlayer;
            }
        }
    }
}
