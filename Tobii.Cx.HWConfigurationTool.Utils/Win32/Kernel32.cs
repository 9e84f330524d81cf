using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Tobii.Cx.HWConfigurationTool.Utils.Win32
{
    public static class Kernel32
    {
        /// <summary>
        /// The session attached to the physical console, 0xFFFFFFFF (-1) when none is.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// The locale of the current user, for new CultureInfo(lcid).
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(SafeFileHandle hFile);

        /// <summary>
        /// Writes the file's buffered data through to the disk. Throws Win32Exception when that
        /// fails.
        /// </summary>
        public static void FlushFileBuffersWrapper(SafeFileHandle hFile)
        {
            if (!FlushFileBuffers(hFile))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
