/*
 * Hosts the licenses page and binds it to a LicensesModel. The add button hands the typed code to
 * the model and shows a translated text saying whether adding succeeded.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Licenses;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation.Licenses
{
    /// <summary>
    /// Interaction logic for LicensesView.xaml
    /// </summary>
    public partial class LicensesView : HwToolPresentationControl
    {
        private readonly LicensesModel _model;

        public LicensesView(string title, string infoText, ImageSource iconSource)
            : base(title, infoText, iconSource)
        {
            InitializeComponent();
            _model = new LicensesModel();
            DataContext = _model;
        }

        public override BaseModel Model
        {
            get { return _model; }
        }

        /// <summary>
        /// An added licence reaches the licence data through the service's licence-changed event.
        /// </summary>
        private void ButtonAddLicenseClick(object sender, RoutedEventArgs e)
        {
            var added = false;
            try
            {
                // Spaces around a pasted code are trimmed before the model sees it.
                added = _model.AddLicense(_textBoxLicenseCode.Text.Trim());
            }
            catch (Exception exception)
            {
                // Any exception counts as a failed add: it is logged, and the user sees the
                // failure text instead of an error dialog.
                Log.Error("Failed to add the license.", exception);
            }

            _textBlockAddLicenseResult.Text = LocalizedResourceManager.GetTranslation(added ? "License_AddLicenseSucceeded" : "License_AddLicenseFailed");
            if (added)
            {
                // The text box is cleared only on success, so a code that failed stays in place to
                // be corrected.
                _textBoxLicenseCode.Clear();
            }
        }
    }
}
