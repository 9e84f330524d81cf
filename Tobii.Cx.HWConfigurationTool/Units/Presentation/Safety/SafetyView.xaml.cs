/*
 * Hosts the safety page. The XAML is bound to a new SafetyModel, which Model also returns. The
 * save button hands saving to SafetyModel.SaveSafetySettings, so the page holds no settings of its
 * own.
 */
using System.Windows;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Safety;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Safety
{
    /// <summary>
    /// Interaction logic for SafetyView.xaml
    /// </summary>
    public partial class SafetyView : HwToolPresentationControl
    {
        private readonly SafetyModel _model;

        public SafetyView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new SafetyModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }

        private void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            _model.SaveSafetySettings();
        }
    }
}
