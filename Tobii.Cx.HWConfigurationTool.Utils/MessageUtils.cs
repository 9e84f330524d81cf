using System;
using System.Diagnostics;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    public static class MessageUtils
    {
        /// <summary>
        /// Sent to every window when the session ends (shutdown, restart or log off).
        /// </summary>
        public const int WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// The message id registered for messageName, the same in every process.
        /// </summary>
        public static int RegisterWindowMessage(string messageName)
        {
            return (int)User32.RegisterWindowMessage(messageName);
        }

        /// <summary>
        /// Posts the message registered for messageName to every top-level window, with this
        /// process's id as wParam, so the sender can tell its own message from the others'.
        /// </summary>
        public static void BroadcastCloseInstances(string messageName)
        {
            var message = User32.RegisterWindowMessage(messageName);
            User32.PostMessage(User32.HWND_BROADCAST, message, new IntPtr(Process.GetCurrentProcess().Id), IntPtr.Zero);
        }
    }
}
