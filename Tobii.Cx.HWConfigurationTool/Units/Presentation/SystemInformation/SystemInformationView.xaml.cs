/*
 * Shows system information: the constructor hands title, info text and icon to
 * HwToolPresentationControl, loads the XAML, then creates one SystemInformationModel and makes it
 * the DataContext that the view's bindings read.
 */
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.SystemInformation;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.SystemInformation
{
    /// <summary>
    /// Interaction logic for SystemInformationView.xaml
    /// </summary>
    public partial class SystemInformationView : HwToolPresentationControl
    {
        private readonly SystemInformationModel _model;

        public SystemInformationView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new SystemInformationModel();
            DataContext = _model;
        }

        /// <summary>
        /// Returns that same instance, so code working through the base class's Model and the XAML
        /// bindings see one shared state.
        /// </summary>
        public override BaseModel Model
        {
            get { return _model; }
        }
    }
}
