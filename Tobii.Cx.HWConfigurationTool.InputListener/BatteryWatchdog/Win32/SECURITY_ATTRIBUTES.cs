using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    /// <summary>
    /// Security descriptor and inheritance of a handle, as taken by the int-typed kernel32 imports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public int bInheritHandle;
    }
}
