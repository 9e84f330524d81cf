using System;
using NAudio.CoreAudioApi;

namespace Tobii.Cx.Common.Audio
{
    /// <summary>The master volume of an audio device.</summary>
    public interface IMixer
    {
        bool IsMuted { get; set; }

        /// <summary>The volume in percent, 0 to 100.</summary>
        float VolumeLevel { get; set; }
    }

    /// <summary>The mixer of the default playback device, through the Windows core audio API.</summary>
    public class Mixer : IMixer
    {
        private readonly AudioEndpointVolume _volume;

        private Mixer(AudioEndpointVolume volume)
        {
            _volume = volume;
        }

        public static IMixer Create()
        {
            var enumerator = new MMDeviceEnumerator();
            return new Mixer(enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume);
        }

        public bool IsMuted
        {
            get { return _volume.Mute; }
            set { _volume.Mute = value; }
        }

        public float VolumeLevel
        {
            get { return _volume.MasterVolumeLevelScalar * 100.0f; }
            set { _volume.MasterVolumeLevelScalar = Math.Max(0.0f, Math.Min(100.0f, value)) / 100.0f; }
        }
    }
}
