/*
 * Shows the buttons page and lets the user pick the command that each of the buttons A, B and C
 * runs. Each click handler passes its button letter and current command to ChooseCommand.
 * ChooseCommand shows the command dialog and, on OK, hands back the choice, which the handler
 * stores on the model. On cancel the model is left as it was.
 */
using System.Windows;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Buttons;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Buttons
{
    /// <summary>
    /// Interaction logic for ButtonsView.xaml
    /// </summary>
    public partial class ButtonsView : HwToolPresentationControl
    {
        private readonly ButtonsModel _model;

        public ButtonsView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new ButtonsModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }

        private void ButtonAButtonCommandClick(object sender, RoutedEventArgs e)
        {
            Command command;
            if (ChooseCommand("A", _model.AButtonCommand, out command))
            {
                _model.AButtonCommand = command;
            }
        }

        private void ButtonBButtonCommandClick(object sender, RoutedEventArgs e)
        {
            Command command;
            if (ChooseCommand("B", _model.BButtonCommand, out command))
            {
                _model.BButtonCommand = command;
            }
        }

        private void ButtonCButtonCommandClick(object sender, RoutedEventArgs e)
        {
            Command command;
            if (ChooseCommand("C", _model.CButtonCommand, out command))
            {
                _model.CButtonCommand = command;
            }
        }

        /// <summary>
        /// Shows the command dialog on the current command; true when closed with OK, selected then
        /// being the choice (null for no command). A chosen application goes first in the saved
        /// list of recent applications.
        /// </summary>
        private bool ChooseCommand(string buttonName, Command current, out Command selected)
        {
            // The saved list is read anew on every click, so an application saved from one button
            // appears in the next dialog.
            var recentApplications = RecentApplicationsSettings.Deserialize(3);
            // The dialog selects an application command only when the list holds it.
            if (current is RunApplicationCommand)
            {
                // This addition is saved only if the dialog ends on an application command.
                recentApplications.AddRecentApplication((RunApplicationCommand)current);
            }

            // Owner ties the dialog to this page's window, so it stays on top of that window while
            // it is open.
            var dialog = new CommandDialog.CommandDialog(Title + ": " + buttonName)
                             {
                                 Owner = Window.GetWindow(this),
                                 MaxNumberRecentApplications = recentApplications.MaxNumberRecentApplications,
                                 RecentApplications = recentApplications.RecentApplications
                             };
            // Set after RecentApplications, which it is matched against.
            dialog.SelectedCommand = current;

            // Set before the dialog opens, so the out parameter has a value on cancel as well.
            selected = null;
            // ShowDialog returns bool?, and both false and null count as cancel.
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            // This may be null when the user chose no command, and the handler then stores that
            // null on the model.
            selected = dialog.SelectedCommand;
            if (selected is RunApplicationCommand)
            {
                // The dialog's list is taken back first, so the saved list starts from it, and
                // then the choice is put at its head.
                recentApplications.RecentApplications = dialog.RecentApplications;
                recentApplications.AddRecentApplication((RunApplicationCommand)selected);
                // The list is written only when an application is chosen; picking another kind of
                // command, or none, leaves the saved list unchanged.
                recentApplications.Serialize();
            }
            return true;
        }
    }
}
