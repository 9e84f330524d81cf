/*
 * Declares managed counterparts of the Win32 device-change notification API. These are the DBT
 * event and device-type codes found in WM_DEVICECHANGE messages, the flags for
 * RegisterDeviceNotification, the DEV_BROADCAST structures that messages point to, and P/Invoke
 * declarations to register and unregister a notification handle. A few device path prefixes and
 * interface class GUIDs are included for matching specific devices. The class holds no state and
 * only supplies declarations.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.HWConfigurationTool.Utils.Win32
{
    public static class DeviceChange
    {
        /// <summary>
        /// Values of wParam in a WM_DEVICECHANGE message, as defined in the Windows headers.
        /// </summary>
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;
        public const int DBT_CONFIGCHANGED = 0x0018;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        public const int DBT_QUERYCHANGECONFIG = 0x0017;
        public const int DBT_USERDEFINED = 0xFFFF;

        /// <summary>
        /// Values for the flags argument of RegisterDeviceNotification. They choose between a
        /// window handle and a service handle as recipient, and whether every interface class is
        /// reported.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        public const int DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;

        /// <summary>
        /// Values found in dbch_DeviceType of DEV_BROADCAST_HDR. They tell which larger structure
        /// the message pointer actually refers to.
        /// </summary>
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const int DBT_DEVTYP_HANDLE = 6;
        public const int DBT_DEVTYP_OEM = 0;
        public const int DBT_DEVTYP_PORT = 3;
        public const int DBT_DEVTYP_VOLUME = 2;

        /// <summary>
        /// The device ID of the A6700 HID joystick, taken from the device instance path.
        /// </summary>
        public static readonly string ID_JoyCableA6700 = @"\\?\HID#VID_07C0&PID_1123";

        /// <summary>
        /// The device ID of the internal C5 controller, taken from the device instance path.
        /// </summary>
        public static readonly string ID_Internal_CxxController = @"\\?\HID#VID_07C0&PID_1120";

        /// <summary>
        /// The device ID of the IS platform USB device, taken from the device instance path.
        /// </summary>
        public static readonly string ID_TobiiIsPlatform = @"\\?\USB#VID_0525&PID_A4A2";

        /// <summary>
        /// Device interface class GUIDs that can be placed in dbcc_classguid to filter a
        /// registration. These fields are not readonly, so code can reassign them.
        /// </summary>
        public static Guid Guid_UsbRawDevice = new Guid("{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
        public static Guid Guid_DiskDevice = new Guid("{53f56307-b6bf-11d0-94f2-00a0c91efb8b}");
        public static Guid Guid_NetworkCard = new Guid("{ad498944-762f-11d0-8dcb-00c04fc3358c}");
        public static Guid Guid_HumanInterfaceDevice = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        /// <summary>
        /// Used as a registration filter. dbcc_size must be set to the structure size before the
        /// call. dbcc_name holds only the first character of the variable-length name.
        /// </summary>
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// Used for reading notifications from a message pointer. Unicode layout and a fixed
        /// 255-char buffer let the full device path be read into dbcc_name, with the GUID taken as
        /// 16 raw bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE_1
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public byte[] dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }

        /// <summary>
        /// Common header of every DEV_BROADCAST structure. Read it first and check dbch_DeviceType
        /// before reading the pointer as a more specific structure.
        /// </summary>
        public struct DEV_BROADCAST_HDR
        {
            public int dbch_Size;
            public int dbch_DeviceType;
            public int dbch_Reserved;
        }

        public struct DEV_BROADCAST_OEM
        {
            public int dbco_size;
            public int dbco_devicetype;
            public int dbco_reserved;
            public int dbco_identifier;
            public int dbco_suppfunc;
        }

        public struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_servicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public int dbcv_flags;
        }

        /// <summary>
        /// Win32 API imports for managing Windows device change notifications.
        /// NOTE: Requires that the application somehow gets WindowsMessages->WidProc from the main message pump.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(
           IntPtr hRecipient,
           IntPtr NotificationFilter,
           UInt32 flags);

        /// <summary>
        /// Overload that takes the filter structure directly. On failure it returns IntPtr.Zero,
        /// and because SetLastError is true the error can be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(
           IntPtr hRecipient,
           ref DEV_BROADCAST_DEVICEINTERFACE NotificationFilter,
           UInt32 flags);

        /// <summary>
        /// Takes the handle returned by a successful RegisterDeviceNotification call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);
    }
}
