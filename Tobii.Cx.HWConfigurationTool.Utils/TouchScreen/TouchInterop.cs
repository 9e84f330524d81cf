using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.HWConfigurationTool.Utils.TouchScreen
{
    /// <summary>
    /// The API of the TouchKit driver, a DLL in its install folder (%ProgramFiles%\TouchKit), which
    /// TouchProxyFactory adds to PATH.
    /// </summary>
    internal static class TouchKitInterop
    {
        private const string DllName = "TouchKitApi.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int EnumerateTouchInstance(IntPtr hWnd, IntPtr pContext, TouchProxy.XTouchEnumCallbackProc cb);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDevice(string symbolicName);

        [DllImport(DllName)]
        public static extern bool CloseDevice(IntPtr hFile);

        [DllImport(DllName)]
        public static extern bool DoCalibration(IntPtr hFile, IntPtr hParentWnd, IntPtr pContext, TouchProxy.MapCallbackRoutine cb);

        [DllImport(DllName)]
        public static extern bool GetMouseMode(IntPtr hFile, ref TouchProxy.MouseMode mouseMode);

        [DllImport(DllName)]
        public static extern void SetMouseMode(IntPtr hFile, TouchProxy.MouseMode mouseMode);

        [DllImport(DllName)]
        public static extern bool StartDeviceThread(IntPtr hFile);

        [DllImport(DllName)]
        public static extern bool StopDeviceThread(IntPtr hFile);

        /// <summary>
        /// Clears or sets the disabled bit of the device's mouse mode.
        /// </summary>
        public static void EnableTouch(IntPtr hFile, bool enable)
        {
            var mouseMode = new TouchProxy.MouseMode();
            if (GetMouseMode(hFile, ref mouseMode))
            {
                mouseMode.Mode = enable ? mouseMode.Mode & ~TouchProxy.MouseModeDisabled : mouseMode.Mode | TouchProxy.MouseModeDisabled;
                SetMouseMode(hFile, mouseMode);
            }
        }
    }

    /// <summary>
    /// The API of the eGalaxTouch driver, a DLL in its install folder (%ProgramFiles%\eGalaxTouch),
    /// which TouchProxyFactory adds to PATH. Same calls as TouchKit's.
    /// </summary>
    internal static class GalaxyTouchInterop
    {
        private const string DllName = "xTouch.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int EnumerateTouchInstance(IntPtr hWnd, IntPtr pContext, TouchProxy.XTouchEnumCallbackProc cb);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDevice(string symbolicName);

        [DllImport(DllName)]
        public static extern bool CloseDevice(IntPtr hFile);

        [DllImport(DllName)]
        public static extern bool DoCalibration(IntPtr hFile, IntPtr hParentWnd, IntPtr pContext, TouchProxy.MapCallbackRoutine cb);

        [DllImport(DllName)]
        public static extern bool GetMouseMode(IntPtr hFile, ref TouchProxy.MouseMode mouseMode);

        [DllImport(DllName)]
        public static extern void SetMouseMode(IntPtr hFile, TouchProxy.MouseMode mouseMode);

        [DllImport(DllName)]
        public static extern bool StartDeviceThread(IntPtr hFile);

        [DllImport(DllName)]
        public static extern bool StopDeviceThread(IntPtr hFile);

        /// <summary>
        /// Clears or sets the disabled bit of the device's mouse mode.
        /// </summary>
        public static void EnableTouch(IntPtr hFile, bool enable)
        {
            var mouseMode = new TouchProxy.MouseMode();
            if (GetMouseMode(hFile, ref mouseMode))
            {
                mouseMode.Mode = enable ? mouseMode.Mode & ~TouchProxy.MouseModeDisabled : mouseMode.Mode | TouchProxy.MouseModeDisabled;
                SetMouseMode(hFile, mouseMode);
            }
        }
    }

    /// <summary>
    /// The operation a calibration callback reports (MapResult.MapType); an unknown value reads as
    /// None.
    /// </summary>
    public enum OperationMapType
    {
        None = 0,
        Calibration = 1,
        Linearization = 2
    }

    /// <summary>
    /// How the operation ended (MapResult.MapStatus); an unknown value reads as None.
    /// </summary>
    public enum OperationMapStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2,
        Cancelled = 3
    }
}
