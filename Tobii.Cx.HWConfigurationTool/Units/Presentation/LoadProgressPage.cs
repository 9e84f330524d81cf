using System.Windows.Controls;
using System.Windows.Media;

namespace Tobii.Cx.HWConfigurationTool.Units.Presentation
{
    /// <summary>
    /// Stands in for a page while the window connects to the service; it has no model, so closing
    /// the window meanwhile neither applies nor reverts anything.
    /// </summary>
    public class LoadProgressPage : HwToolPresentationControl
    {
        public LoadProgressPage(string title, string informationText, ImageSource icon)
            : base(title, informationText, icon)
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 16 };
        }
    }
}
