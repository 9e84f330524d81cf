/*
 * Hosts the environment control page. The constructor loads the XAML and binds it to a new
 * EnvironmentControlModel, which Model also returns, so the base class and the bindings share one
 * instance and the page itself keeps no state.
 */
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.EnvironmentControl;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.EnvironmentControl
{
    /// <summary>
    /// Interaction logic for EnvironmentControlView.xaml
    /// </summary>
    public partial class EnvironmentControlView : HwToolPresentationControl
    {
        private readonly EnvironmentControlModel _model;

        public EnvironmentControlView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new EnvironmentControlModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }
    }
}
