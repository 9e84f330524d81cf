/*
 * Presents the device's audio channel and headphone output to a view, reading and writing them
 * directly on CxApi.Instance. Each setting remembers its value from before its first change.
 * OnViewClosing writes those values back when RevertSettings is set. A CxApi property-change
 * handler maps device notifications onto the names the view binds to, so the four channel flags
 * refresh together.
 */
using System;

using Tobii.Cx.Client;
using Tobii.Cx.Common;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Audio
{
    internal class AudioModel : BaseModel
    {

        /// <summary>
        /// -1 means nothing has changed yet. Any other value is the enum or bool, as an int,
        /// captured before the first write.
        /// </summary>
        private int _revertAudioChannel = -1;
        private int _revertHeadphoneOutputEnabled = -1;

        public AudioModel()
        {
            CxApi.Instance.PropertyChanged += CxApi_PropertyChanged;
        }

        public AudioChannel AudioChannel
        {
            get { return CxApi.Instance.AudioChannel; }
            set
            {
                if (CxApi.Instance.AudioChannel != value)
                {
                    // Only the first change is captured, so after Stereo to Left to Right a revert
                    // goes back to Stereo.
                    if (_revertAudioChannel == -1)
                    {
                        _revertAudioChannel = (int)AudioChannel;
                    }
                    
                    CxApi.Instance.AudioChannel = value;
                }
            }
        }

        public bool AudioChannelMute
        {
            get { return (AudioChannel == AudioChannel.Mute); }
        }

        public bool AudioChannelStereo
        {
            get { return (AudioChannel == AudioChannel.Stereo); }
        }

        public bool AudioChannelLeft
        {
            get { return (AudioChannel == AudioChannel.Left); }
        }

        public bool AudioChannelRight
        {
            get { return (AudioChannel == AudioChannel.Right); }
        }

        public bool HeadPhoneOutputEnabled
        {
            get { return CxApi.Instance.HeadPhoneOutputEnabled; }
            set
            {
                // Unlike AudioChannel, this setter writes even when the value is unchanged, and
                // that first same-value write still records a revert value.
                if (_revertHeadphoneOutputEnabled == -1)
                {
                    // Convert.ToInt16 turns false and true into 0 and 1. Both stay above -1 and
                    // turn back into bools through Convert.ToBoolean on close.
                    _revertHeadphoneOutputEnabled = Convert.ToInt16(CxApi.Instance.HeadPhoneOutputEnabled);
                }

                CxApi.Instance.HeadPhoneOutputEnabled = value;
            }
        }

        public bool SpeakerOperationAllow
        {
            get
            {
                // Speaker operation counts as allowed only when the device holds exactly this
                // value; any other number, including 0, means not allowed.
                return CxApi.Instance.SpeakerOperationAllow == Safety.SafetyModel.SpeakerOperationAllowValue;
            }
        }


        internal override void OnViewClosing()
        {
            if (RevertSettings)
            {
                if (_revertAudioChannel > -1)
                {
                    CxApi.Instance.AudioChannel = (AudioChannel)_revertAudioChannel;
                }
                if (_revertHeadphoneOutputEnabled > -1)
                {
                    CxApi.Instance.HeadPhoneOutputEnabled = Convert.ToBoolean(_revertHeadphoneOutputEnabled);
                }
            }
        }

        private void CxApi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AudioChannel")
            {
                // The four flags are all derived from AudioChannel, so a single channel change has
                // to notify every one of them.
                NotifyPropertyChanged("AudioChannelMute");
                NotifyPropertyChanged("AudioChannelStereo");
                NotifyPropertyChanged("AudioChannelLeft");
                NotifyPropertyChanged("AudioChannelRight");

            }
            else if (e.PropertyName == "HeadPhoneOutputEnabled" ||
                     e.PropertyName == "SpeakerOperationAllow")
            {
                // These names are forwarded unchanged because this model uses the same property
                // names as CxApi.
                NotifyPropertyChanged(e.PropertyName);
            }
        }
    }
}
