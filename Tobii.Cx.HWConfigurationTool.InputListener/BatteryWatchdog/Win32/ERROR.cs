/*
 * Win32 error codes compared with Marshal.GetLastWin32Error during battery enumeration.
 */
namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    public abstract class ERROR
    {
        public const int ERROR_INSUFFICIENT_BUFFER = 0x7A;
        public const int ERROR_NO_MORE_ITEMS = 0x103;
    }
}
