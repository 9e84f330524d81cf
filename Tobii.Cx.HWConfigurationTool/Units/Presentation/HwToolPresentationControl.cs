using System.Windows.Controls;
using System.Windows.Media;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation
{
    /// <summary>
    /// Base of the settings pages listed by HWConfigurationToolWindow. The style keyed by this type
    /// in Application.xaml shows the icon, title and information text above the page's content.
    /// </summary>
    public class HwToolPresentationControl : UserControl
    {
        protected HwToolPresentationControl(string title, string informationText, ImageSource icon)
        {
            Title = title;
            InformationText = informationText;
            Icon = icon;
            // A resource reference, as the derived pages would not pick up a style keyed by this
            // type on their own.
            SetResourceReference(StyleProperty, typeof(HwToolPresentationControl));
        }

        public string Title { get; private set; }

        public string InformationText { get; private set; }

        public ImageSource Icon { get; private set; }

        /// <summary>
        /// The page's model, taken through RevertSettings and OnViewClosing when the window closes
        /// with OK or Cancel; null for a page with nothing to apply or revert.
        /// </summary>
        public virtual BaseModel Model
        {
            get { return null; }
        }
    }
}
