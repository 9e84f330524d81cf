/*
 * Wraps one touch-screen device behind the driver proxy chosen by TouchProxyFactory. The
 * constructor enumerates devices, and the enumeration callback opens a handle to the first device
 * reported, which all later calls use. StartCalibration starts the device thread and begins
 * calibration. The native map callback stops that thread and raises OperationCompleted with a
 * TouchScreenEventArgs built from the returned data. TouchScreenEnabled reads or sets touch input
 * through the mouse-mode calls. Dispose or the finalizer closes the handle once.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Cx.Common;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Utils.TouchScreen
{
    /// <summary>
    /// Encapsulates the device calibration services offered by the TouchScreen API. This class can also be used to 
    /// enable and disable touch input.
    /// </summary>
    public sealed class TouchScreen : IDisposable
    {
        public event EventHandler<TouchScreenEventArgs> OperationCompleted;
        private IntPtr _hDevice = IntPtr.Zero;
        private readonly TouchProxy _proxy;
        /// <summary>
        /// Starts true and is set to false when no proxy exists or enumeration throws. Most members
        /// check it, or a non-zero handle, before calling the proxy.
        /// </summary>
        private readonly bool _touchInstalled = true;
        /// <summary>
        /// Holding the delegate in a field keeps it referenced for the object's lifetime. The
        /// garbage collector therefore does not collect it while native code may still call it.
        /// </summary>
        private TouchProxy.MapCallbackRoutine _mapCallbackRoutineDelegate;

        /// <summary>
        /// If no proxy is found or enumeration throws, the object is still created, with
        /// TouchInstalled false. If the driver reports zero devices, construction fails with an
        /// exception.
        /// </summary>
        public TouchScreen()
        {
            _proxy = TouchProxyFactory.CreateProxy();
            if (_proxy == null)
            {
                Log.Error("No supported touch provider installed");
                _touchInstalled = false;
                return;
            }

            int deviceCount;
            try
            {
                deviceCount = _proxy.EnumerateTouchInstance(IntPtr.Zero, IntPtr.Zero, EnumDeviceCallback);
            }
            catch (Exception e)
            {
                Log.Error("TouchKit drivers not installed or wrong drivers installed.", e);
                _touchInstalled = false;
                return;
            }
            // Enumeration reported no device, so no handle can have been opened. This is treated
            // as fatal rather than as "touch not installed".
            if (deviceCount == 0)
            {
                Log.Error("No touch device detected in system");
                throw new ApplicationException("No touch device detected in system");
            }

            if (deviceCount > 1)
            {
                // Only the first device reported gets a handle, because EnumDeviceCallback skips
                // every later one once the handle is set.
                Log.Warn("Multiple touch devices detected, selecting first one");
            }
        }

        public bool TouchInstalled
        {
            get { return _touchInstalled; }
        }

        public void StartCalibration(HandleRef hParentWnd)
        {
            StartCalibration(hParentWnd.Handle);
        }

        /// <summary>
        /// Does nothing when no handle was opened. Completion is reported only through
        /// OperationCompleted, from MapCallback.
        /// </summary>
        private void StartCalibration(IntPtr hParentWnd)
        {
            if (_hDevice != IntPtr.Zero && _touchInstalled)
            {
                _proxy.StartDeviceThread(_hDevice);
                _proxy.DoCalibration(_hDevice, hParentWnd, IntPtr.Zero, MapCallbackRoutineDelegate);
            }
        }

        private TouchProxy.MapCallbackRoutine MapCallbackRoutineDelegate
        {
            get
            {
                if (_mapCallbackRoutineDelegate == null)
                {
                    _mapCallbackRoutineDelegate = MapCallback;
                }

                return _mapCallbackRoutineDelegate;
            }
        }

        /// <summary>
        /// CleanUp zeroes the handle, so calling Dispose twice, or Dispose followed by the
        /// finalizer, closes the device only once.
        /// </summary>
        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        ~TouchScreen()
        {
            CleanUp();
        }

        private void CleanUp()
        {
            if (_hDevice != IntPtr.Zero)
            {
                // A handle opened before enumeration failed is closed too.
                if (_proxy != null)
                    _proxy.CloseDevice(_hDevice);
                _hDevice = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns true for every device, so enumeration continues after the first device is
        /// opened. Later devices are counted but not opened.
        /// </summary>
        private bool EnumDeviceCallback(IntPtr pContext, string symbolicName, int type)
        {
            if (_hDevice == IntPtr.Zero && _touchInstalled)
            {
                _hDevice = _proxy.CreateDevice(symbolicName);
                if (_hDevice == IntPtr.Zero)
                {
                    Log.Error("Unable to create device from symbolic name");
                }
            }
            return true;
        }

        /// <summary>
        /// Runs when calibration finishes. It stops the device thread that StartCalibration
        /// started, then raises the event. wParam becomes the EEPROM flag, which is true only when
        /// it equals 1.
        /// </summary>
        private bool MapCallback(IntPtr pContext, IntPtr wParam, IntPtr lParam)
        {
            if (_touchInstalled)
            {
                // lParam must point to memory laid out as MapResult.
                var mapData = (TouchProxy.MapResult)Marshal.PtrToStructure(lParam, typeof(TouchProxy.MapResult));
                var eventArgs = new TouchScreenEventArgs(wParam.ToInt32(), mapData.HWnd, mapData.HFile, mapData.MapType, mapData.MapStatus);
                _proxy.StopDeviceThread(_hDevice);
                EventHelper.Fire(OperationCompleted, this, eventArgs);
            }
            return true;
        }

        public bool TouchScreenEnabled
        {
            get
            {
                var isEnabled = false;
                if (_hDevice != IntPtr.Zero)
                {
                    TouchProxy.MouseMode mouseMode = new TouchProxy.MouseMode();
                    if (!_proxy.GetMouseMode(_hDevice, ref mouseMode))
                    {
                        Log.Warn("TouchKitApi.GetMouseMode returned false.");
                    }
                    // For example, Mode 0x20000001 has the bit set and reads as disabled, while
                    // Mode 0x1 reads as enabled. If GetMouseMode fails, Mode stays 0, so the
                    // result is true.
                    isEnabled = ((mouseMode.Mode & (TouchProxy.MouseModeDisabled)) == 0x00000000);
                }
                return isEnabled;
            }
            set
            {
                // Without an open handle, setting this property does nothing.
                if (_hDevice != IntPtr.Zero)
                {
                    _proxy.EnableTouch(_hDevice, value);
                }
            }
        }
    }

    public class TouchScreenEventArgs : EventArgs
    {
        private readonly bool _eepromVerify;
        private readonly IntPtr _hWnd;
        private readonly IntPtr _hDevice;
        private readonly OperationMapType _mapType;
        private readonly OperationMapStatus _mapStatus;

        internal TouchScreenEventArgs(int eepromVerify, IntPtr hWnd, IntPtr hDevice, int mapType, int mapStatus)
        {
            _eepromVerify = eepromVerify == 1;
            _hWnd = hWnd;
            _hDevice = hDevice;
            _mapType = TranslateMapData<OperationMapType>(mapType);
            _mapStatus = TranslateMapData<OperationMapStatus>(mapStatus);
        }

        public bool EEPromVerifiedOk
        {
            get { return _eepromVerify; }
        }

        public IntPtr WindowHandle
        {
            get { return _hWnd; }
        }

        public IntPtr DeviceHandle
        {
            get { return _hDevice; }
        }

        public OperationMapType OperationType
        {
            get { return _mapType; }
        }

        public OperationMapStatus OperationStatus
        {
            get { return _mapStatus; }
        }

        /// <summary>
        /// Converts a raw int to an enum only when it matches a defined member. Any other value
        /// gives default(T), the enum's zero value.
        /// </summary>
        private static T TranslateMapData<T>(int data) where T : struct
        {
            T result = new T();

            if (Enum.IsDefined(typeof(T), data))
            {
                result = (T)Enum.ToObject(typeof(T), data);
            }

            return result;
        }
    }
}
