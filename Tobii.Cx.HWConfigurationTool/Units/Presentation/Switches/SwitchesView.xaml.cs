using System.Windows;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Switches;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Switches
{
    /// <summary>
    /// Interaction logic for SwitchesView.xaml
    /// </summary>
    public partial class SwitchesView : HwToolPresentationControl
    {
        private readonly SwitchesModel _model;

        public SwitchesView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new SwitchesModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }

        private void ButtonSwitch1CommandClick(object sender, RoutedEventArgs e)
        {
            Command command;
            if (ChooseCommand("1", _model.Switch1Command, out command))
            {
                _model.Switch1Command = command;
            }
        }

        private void ButtonSwitch2CommandClick(object sender, RoutedEventArgs e)
        {
            Command command;
            if (ChooseCommand("2", _model.Switch2Command, out command))
            {
                _model.Switch2Command = command;
            }
        }

        /// <summary>
        /// Shows the command dialog on the current command; true when closed with OK, selected then
        /// being the choice (null for no command). A chosen application goes first in the saved
        /// list of recent applications.
        /// </summary>
        private bool ChooseCommand(string switchName, Command current, out Command selected)
        {
            var recentApplications = RecentApplicationsSettings.Deserialize(3);
            // The dialog selects an application command only when the list holds it.
            if (current is RunApplicationCommand)
            {
                recentApplications.AddRecentApplication((RunApplicationCommand)current);
            }

            var dialog = new CommandDialog.CommandDialog(Title + ": " + switchName)
                             {
                                 Owner = Window.GetWindow(this),
                                 MaxNumberRecentApplications = recentApplications.MaxNumberRecentApplications,
                                 RecentApplications = recentApplications.RecentApplications
                             };
            // Set after RecentApplications, which it is matched against.
            dialog.SelectedCommand = current;

            selected = null;
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            selected = dialog.SelectedCommand;
            if (selected is RunApplicationCommand)
            {
                recentApplications.RecentApplications = dialog.RecentApplications;
                recentApplications.AddRecentApplication((RunApplicationCommand)selected);
                recentApplications.Serialize();
            }
            return true;
        }
    }
}
