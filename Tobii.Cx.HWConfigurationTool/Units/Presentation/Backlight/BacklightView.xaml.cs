/*
 * Hosts the backlight page. The constructor loads the XAML, creates a BacklightModel and makes it
 * the DataContext, so the bindings and the base class's Model reach the same instance.
 */
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Backlight;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Backlight
{
    /// <summary>
    /// Interaction logic for BacklightView.xaml
    /// </summary>
    public partial class BacklightView : HwToolPresentationControl
    {
        private readonly BacklightModel _model;

        public BacklightView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new BacklightModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }
    }
}
