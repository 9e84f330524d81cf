/*
 * Declares the Win32 calls for reaching the active console session from outside it. They find the
 * console session's ID and read that session's user token and user name. CreateProcessAsUser then
 * starts a process under that token. Every handle these calls return belongs to the caller and is
 * closed with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.Win32
{
    public static class Kernel32
    {
        [DllImport("kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// This closes the token from WTSQueryUserToken and the process and thread handles from
        /// CreateProcessAsUser.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }

    public static class WtsApi
    {
        private const int WTSUserName = 5;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>The name of the user logged on to a session on the server; null when it cannot be read.</summary>
        public static string GetUserName(IntPtr server, int sessionId)
        {
            IntPtr buffer;
            int bytesReturned;
            // The API allocates the buffer, and the finally block frees it, so a failing string
            // read does not leak it. CharSet.Unicode binds the wide entry point, which is why the
            // buffer is read as UTF-16.
            if (!WTSQuerySessionInformation(server, sessionId, WTSUserName, out buffer, out bytesReturned))
            {
                // A failed query gives null, not an exception; because of SetLastError, the reason
                // is available from Marshal.GetLastWin32Error.
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }

    public static class AdvApi32
    {
        /// <summary>
        /// Sequential layout keeps the native field order. cb must hold Marshal.SizeOf of this
        /// struct before CreateProcessAsUser is called, and the string fields marshal as UTF-16 to
        /// match CharSet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Filled by CreateProcessAsUser; hProcess and hThread are open handles that must be closed
        /// with CloseHandle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Failure returns false, with the error code left for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);
    }
}
