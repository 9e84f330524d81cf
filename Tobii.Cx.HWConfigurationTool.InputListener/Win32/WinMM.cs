using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.HWConfigurationTool.InputListener.Win32
{
    /// <summary>
    /// The joystick functions of the Windows multimedia API (winmm.dll), through which the hardware
    /// buttons and switches are read.
    /// </summary>
    internal static class WinMM
    {
        public const int JOYERR_NOERROR = 0;

        /// <summary>
        /// joyGetPosEx flag: fill dwButtons.
        /// </summary>
        public const int JOY_RETURNBUTTONS = 0x00000080;

        private const int MAXPNAMELEN = 32;
        private const int MAX_JOYSTICKOEMVXDNAME = 260;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct JOYCAPS
        {
            public ushort wMid;
            public ushort wPid;
            /// <summary>
            /// The product name of the driver.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
            public string szPname;
            public int wXmin;
            public int wXmax;
            public int wYmin;
            public int wYmax;
            public int wZmin;
            public int wZmax;
            public int wNumButtons;
            public int wPeriodMin;
            public int wPeriodMax;
            public int wRmin;
            public int wRmax;
            public int wUmin;
            public int wUmax;
            public int wVmin;
            public int wVmax;
            public int wCaps;
            public int wMaxAxes;
            public int wNumAxes;
            public int wMaxButtons;
            /// <summary>
            /// The joystick's key under MediaResources\Joystick in the registry.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
            public string szRegKey;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_JOYSTICKOEMVXDNAME)]
            public string szOEMVxD;
        }

        /// <summary>
        /// dwSize must hold the marshalled size and dwFlags what to return before the call.
        /// dwButtons has one bit per button, bit 0 for button 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct JOYINFOEX
        {
            public int dwSize;
            public int dwFlags;
            public int dwXpos;
            public int dwYpos;
            public int dwZpos;
            public int dwRpos;
            public int dwUpos;
            public int dwVpos;
            public int dwButtons;
            public int dwButtonNumber;
            public int dwPOV;
            public int dwReserved1;
            public int dwReserved2;
        }

        /// <summary>
        /// The number of joysticks the driver supports; ids run from 0 to one less.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int joyGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        public static extern int joyGetDevCaps(IntPtr uJoyID, ref JOYCAPS pjc, int cbjc);

        /// <summary>
        /// JOYERR_NOERROR when the joystick is connected and was read.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int joyGetPosEx(int uJoyID, ref JOYINFOEX pji);
    }
}
