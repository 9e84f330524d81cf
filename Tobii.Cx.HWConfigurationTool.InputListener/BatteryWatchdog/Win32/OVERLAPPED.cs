using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    /// <summary>
    /// State of an asynchronous device call, as taken by the int-typed DeviceIoControl import.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OVERLAPPED
    {
        public IntPtr Internal;
        public IntPtr InternalHigh;
        public int Offset;
        public int OffsetHigh;
        public IntPtr hEvent;
    }
}
