namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    /// <summary>
    /// GDI constant holder; the battery code does not use it.
    /// </summary>
    public abstract class GDI
    {
        /// <summary>
        /// Character length of a form name field.
        /// </summary>
        public const int CCHFORMNAME = 32;
    }
}
