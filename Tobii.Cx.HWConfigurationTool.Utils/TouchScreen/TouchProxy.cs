/*
 * Hides two touch-screen driver families behind one abstract TouchProxy. GalaxyTouch and TouchKit
 * forward every call unchanged to their own interop class. TouchProxyFactory's static constructor
 * appends the TouchKit and eGalaxTouch folders under Program Files to the process PATH and records
 * those folders. CreateProxy then returns the implementation for the first recorded folder that
 * exists, or null if none exists. The nested structs and delegates carry data across the native
 * boundary. A caller opens a device handle through CreateDevice during enumeration, and that
 * handle is then passed to every other method.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Tobii.Cx.HWConfigurationTool.Utils.TouchScreen
{
    internal abstract class TouchProxy
    {
        /// <summary>
        /// A single bit tested against MouseMode.Mode. TouchScreen treats the device as enabled
        /// only when this bit is clear.
        /// </summary>
        public const ulong MouseModeDisabled = 0x20000000u;

        /// <summary>
        /// Filled from a native pointer with Marshal.PtrToStructure. The structs have default
        /// sequential layout, so the field order and types must match the native structure exactly.
        /// </summary>
        public struct MapResult
        {
            public IntPtr HWnd;
            public IntPtr HFile;
            public int MapType;
            public int MapStatus;
        }

        /// <summary>
        /// Passed by ref to GetMouseMode, which fills it. SetMouseMode takes it by value.
        /// </summary>
        public struct MouseMode
        {
            public ulong Mode;
            public ulong TouchSpeed;
            public ulong TouchGridSize;
        }

        /// <summary>
        /// Called once for each touch device found during enumeration. The bool it returns is
        /// handed back to the native enumerator.
        /// </summary>
        public delegate bool XTouchEnumCallbackProc(IntPtr pContext, string symbolicName, int type);
        public abstract bool CloseDevice(IntPtr hFile);
        public abstract IntPtr CreateDevice(string symbolicName);
        public abstract int EnumerateTouchInstance(IntPtr hWnd, IntPtr pContext, XTouchEnumCallbackProc cb);

        /// <summary>
        /// Invoked by the native side when a calibration mapping completes. lParam points to a
        /// MapResult.
        /// </summary>
        public delegate bool MapCallbackRoutine(IntPtr pContext, IntPtr wParam, IntPtr lParam);
        public abstract bool DoCalibration(IntPtr hFile, IntPtr hParentWnd, IntPtr pContext, MapCallbackRoutine cb);

        public abstract bool GetMouseMode(IntPtr hFile, ref MouseMode mouseMode);
        public abstract void SetMouseMode(IntPtr hFile, MouseMode mouseMode);
        public abstract void EnableTouch(IntPtr hFile, bool enable);

        public abstract bool StartDeviceThread(IntPtr hFile);
        public abstract bool StopDeviceThread(IntPtr hFile);
    }

    /// <summary>
    /// Every member forwards directly to GalaxyTouchInterop, with no checks or translation.
    /// </summary>
    internal sealed class GalaxyTouch : TouchProxy
    {
        public override bool CloseDevice(IntPtr hFile)
        {
            return GalaxyTouchInterop.CloseDevice(hFile);
        }

        public override IntPtr CreateDevice(string symbolicName)
        {
            return GalaxyTouchInterop.CreateDevice(symbolicName);
        }

        public override int EnumerateTouchInstance(IntPtr hWnd, IntPtr pContext, XTouchEnumCallbackProc cb)
        {
            return GalaxyTouchInterop.EnumerateTouchInstance(hWnd, pContext, cb);
        }

        public override bool DoCalibration(IntPtr hFile, IntPtr hParentWnd, IntPtr pContext, MapCallbackRoutine cb)
        {
            return GalaxyTouchInterop.DoCalibration(hFile, hParentWnd, pContext, cb);
        }

        public override bool GetMouseMode(IntPtr hFile, ref MouseMode mouseMode)
        {
            return GalaxyTouchInterop.GetMouseMode(hFile, ref mouseMode);
        }

        public override void SetMouseMode(IntPtr hFile, MouseMode mouseMode)
        {
            GalaxyTouchInterop.SetMouseMode(hFile, mouseMode);
        }

        public override void EnableTouch(IntPtr hFile, bool enable)
        {
            GalaxyTouchInterop.EnableTouch(hFile, enable);
        }

        public override bool StartDeviceThread(IntPtr hFile)
        {
            return GalaxyTouchInterop.StartDeviceThread(hFile);
        }

        public override bool StopDeviceThread(IntPtr hFile)
        {
            return GalaxyTouchInterop.StopDeviceThread(hFile);
        }
    }

    /// <summary>
    /// Every member forwards directly to TouchKitInterop, with no checks or translation.
    /// </summary>
    internal sealed class TouchKit : TouchProxy
    {
        public override bool CloseDevice(IntPtr hFile)
        {
            return TouchKitInterop.CloseDevice(hFile);
        }

        public override IntPtr CreateDevice(string symbolicName)
        {
            return TouchKitInterop.CreateDevice(symbolicName);
        }

        public override int EnumerateTouchInstance(IntPtr hWnd, IntPtr pContext, XTouchEnumCallbackProc cb)
        {
            return TouchKitInterop.EnumerateTouchInstance(hWnd, pContext, cb);
        }

        public override bool DoCalibration(IntPtr hFile, IntPtr hParentWnd, IntPtr pContext, MapCallbackRoutine cb)
        {
            return TouchKitInterop.DoCalibration(hFile, hParentWnd, pContext, cb);
        }

        public override bool GetMouseMode(IntPtr hFile, ref MouseMode mouseMode)
        {
            return TouchKitInterop.GetMouseMode(hFile, ref mouseMode);
        }

        public override void SetMouseMode(IntPtr hFile, MouseMode mouseMode)
        {
            TouchKitInterop.SetMouseMode(hFile, mouseMode);
        }

        public override void EnableTouch(IntPtr hFile, bool enable)
        {
            TouchKitInterop.EnableTouch(hFile, enable);
        }

        public override bool StartDeviceThread(IntPtr hFile)
        {
            return TouchKitInterop.StartDeviceThread(hFile);
        }

        public override bool StopDeviceThread(IntPtr hFile)
        {
            return TouchKitInterop.StopDeviceThread(hFile);
        }
    }

    internal static class TouchProxyFactory
    {
        /// <summary>
        /// Runs once, before the first use of the type. If PATH or ProgramFiles is missing, Paths
        /// stays empty and CreateProxy always returns null.
        /// </summary>
        static TouchProxyFactory()
        {
            Paths = new List<string>();

            var pathVariable = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrEmpty(pathVariable))
                return;

            var programFilesVariable = Environment.GetEnvironmentVariable("ProgramFiles");
            if (string.IsNullOrEmpty(programFilesVariable))
                return;

            // Add paths for TouchKit and eGalaxTouch
            var touchKitPath = Path.Combine(programFilesVariable, "TouchKit");
            var eGalaxTouchPath = Path.Combine(programFilesVariable, "eGalaxTouch");
            // SetEnvironmentVariable with no target changes only this process's environment, so
            // libraries in those folders can be found on its search path.
            var newPath = pathVariable + ";" + touchKitPath + ";" + eGalaxTouchPath;
            Environment.SetEnvironmentVariable("PATH", newPath);

            // eGalaxTouch is added first, so it wins when both folders exist.
            Paths.Add(eGalaxTouchPath);
            Paths.Add(touchKitPath);
        }

        private static readonly List<string> Paths;

        /// <summary>
        /// Returns a new proxy on each call, chosen by the first existing folder in Paths.
        /// </summary>
        public static TouchProxy CreateProxy()
        {
            var path = string.Empty;
            foreach (var candidate in Paths)
            {
                if (Directory.Exists(candidate))
                {
                    path = candidate;
                    break;
                }
            }

            if (string.IsNullOrEmpty(path))
                return null;

            // For example, "C:\Program Files\TouchKit" gives "TouchKit". A folder with any other
            // name falls to the default case and returns null.
            var pathName = Path.GetFileNameWithoutExtension(path);
            switch (pathName)
            {
                case "TouchKit":
                    return new TouchKit();
                case "eGalaxTouch":
                    return new GalaxyTouch();
                default:
                    return null;
            }
        }
    }
}
