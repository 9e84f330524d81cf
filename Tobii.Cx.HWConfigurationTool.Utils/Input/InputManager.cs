using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tobii.Cx.HWConfigurationTool.Utils.Win32;

namespace Tobii.Cx.HWConfigurationTool.Utils.Input
{
    /// <summary>
    /// Emulates a key press or a mouse click through SendInput, at the current focus and pointer
    /// position.
    /// </summary>
    public static class InputManager
    {
        /// <summary>
        /// Presses and releases the key (modifier bits of key are ignored).
        /// </summary>
        public static void EmulateKeyStroke(Keys key)
        {
            var keyCode = key & Keys.KeyCode;
            var flags = IsExtendedKey(keyCode) ? User32.KEYEVENTF_EXTENDEDKEY : 0;
            Send(KeyboardInput((ushort)keyCode, flags), KeyboardInput((ushort)keyCode, flags | User32.KEYEVENTF_KEYUP));
        }

        /// <summary>
        /// Presses and releases the left, middle or right button; any other value sends nothing.
        /// </summary>
        public static void EmulateMouseClick(MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.Left:
                    Send(MouseInput(User32.MOUSEEVENTF_LEFTDOWN), MouseInput(User32.MOUSEEVENTF_LEFTUP));
                    break;
                case MouseButtons.Middle:
                    Send(MouseInput(User32.MOUSEEVENTF_MIDDLEDOWN), MouseInput(User32.MOUSEEVENTF_MIDDLEUP));
                    break;
                case MouseButtons.Right:
                    Send(MouseInput(User32.MOUSEEVENTF_RIGHTDOWN), MouseInput(User32.MOUSEEVENTF_RIGHTUP));
                    break;
            }
        }

        /// <summary>
        /// Keys that the keyboard sends with the extended-key prefix; without the flag, Windows
        /// reads them as their number-pad twins.
        /// </summary>
        private static bool IsExtendedKey(Keys key)
        {
            switch (key)
            {
                case Keys.Insert:
                case Keys.Delete:
                case Keys.Home:
                case Keys.End:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Divide:
                    return true;
                default:
                    return false;
            }
        }

        private static User32.INPUT KeyboardInput(ushort virtualKey, uint flags)
        {
            var input = new User32.INPUT { type = User32.INPUT_KEYBOARD };
            input.u.ki.wVk = virtualKey;
            input.u.ki.dwFlags = flags;
            return input;
        }

        private static User32.INPUT MouseInput(uint flags)
        {
            var input = new User32.INPUT { type = User32.INPUT_MOUSE };
            input.u.mi.dwFlags = flags;
            return input;
        }

        private static void Send(params User32.INPUT[] inputs)
        {
            User32.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(User32.INPUT)));
        }
    }
}
