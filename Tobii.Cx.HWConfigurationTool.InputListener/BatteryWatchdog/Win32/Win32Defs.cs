using System;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    /// <summary>
    /// Win32 values shared by the SetupAPI and kernel32 calls.
    /// </summary>
    public abstract class Win32Defs
    {
        /// <summary>
        /// Returned by CreateFile and SetupDiGetClassDevs when no handle could be opened.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    }
}
