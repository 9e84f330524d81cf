/*
 * Shows wireless settings: the base class receives title, info text and icon, InitializeComponent
 * loads the XAML, and a single WirelessSettingsModel becomes the DataContext for its bindings.
 */
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.WirelessSettings;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.WirelessSettings
{
    /// <summary>
    /// Interaction logic for WirelessSettingsView.xaml
    /// </summary>
    public partial class WirelessSettingsView : HwToolPresentationControl
    {
        private readonly WirelessSettingsModel _model;

        public WirelessSettingsView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new WirelessSettingsModel();
            DataContext = _model;
        }

        /// <summary>
        /// Hands out the very model bound in the constructor; the field is readonly, so it is never
        /// replaced.
        /// </summary>
        public override BaseModel Model
        {
            get { return _model; }
        }
    }
}
