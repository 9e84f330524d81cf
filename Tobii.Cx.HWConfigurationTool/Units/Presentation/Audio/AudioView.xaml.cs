/*
 * Code-behind for the audio settings view. It creates its own AudioModel, binds it as the
 * DataContext and hands it to the base class through the Model override. Each of the four channel
 * check controls then writes its matching AudioChannel value to the model when it becomes checked.
 */
using System.Windows;
using System.Windows.Media;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Audio;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Audio
{
    /// <summary>
    /// Interaction logic for AudioView.xaml
    /// </summary>
    public partial class AudioView : HwToolPresentationControl
    {
        private readonly AudioModel _model;

        public AudioView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new AudioModel();
            // Set after InitializeComponent so that the bindings declared in XAML resolve against
            // this model instance.
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get
            {
                return _model;
            }
        }

        private void _checkAudioChannelMute_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the ?? false treats an indeterminate (null) state
            // as unchecked. Only a true state writes the channel, and the same guard is used in
            // the three handlers below.
            if (_checkAudioChannelMute.IsChecked ?? false)
            {
                _model.AudioChannel = AudioChannel.Mute;
            }
        }

        private void _checkAudioChannelStereo_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkAudioChannelStereo.IsChecked ?? false)
            {
                _model.AudioChannel = AudioChannel.Stereo;
            }
        }

        private void _checkAudioChannelLeft_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkAudioChannelLeft.IsChecked ?? false)
            {
                _model.AudioChannel = AudioChannel.Left;
            }
        }

        private void _checkAudioChannelRight_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkAudioChannelRight.IsChecked ?? false)
            {
                _model.AudioChannel = AudioChannel.Right;
            }
        }
    }
}
