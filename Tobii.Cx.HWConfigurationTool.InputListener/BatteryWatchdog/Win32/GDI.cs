namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    /// <summary>
    /// GDI constant holder, not used by the battery code shown.
    /// </summary>
    public abstract class GDI
    {
        /// <summary>
        /// Character length of a form name field.
        /// </summary>
        public const int CCHFORMNAME = 32;
    }
}
