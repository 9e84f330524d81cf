using System.ComponentModel;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic
{
    /// <summary>
    /// Base of the page models. The window sets RevertSettings (true for Cancel, false for OK) and
    /// then calls OnViewClosing on each page's model before it stores the board's settings.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when the window closes with Cancel: OnViewClosing then writes back the values the
        /// page changed.
        /// </summary>
        public bool RevertSettings { get; set; }

        /// <summary>
        /// Called once when the window closes through OK or Cancel; a model with nothing to apply
        /// or revert keeps this empty body.
        /// </summary>
        internal virtual void OnViewClosing()
        {
        }

        /// <summary>
        /// Raised on the caller's thread, which for changes coming from the service is a WCF
        /// thread; WPF bindings marshal such changes themselves.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
