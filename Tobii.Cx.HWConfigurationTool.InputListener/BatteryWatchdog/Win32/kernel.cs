/*
 * Declares the kernel32 entry points the battery code uses to open a device path, send battery
 * IOCTLs and close the handle, along with the flag enums and IOCTL codes passed to them.
 * DeviceIoControl is declared several times, and each overload types its input and output buffers
 * as the struct, uint or StringBuilder that a given query exchanges, so the marshaller copies them
 * in and out. The overloads with SetLastError = true let callers read the failure reason through
 * Marshal.GetLastWin32Error. Enum and constant values are passed straight to Win32, so they must
 * keep their exact numeric values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32
{
    public abstract class Kernel
    {
        /// <summary>
        /// Access rights combined with | for CreateFile's dwDesiredAccess; GetBatteryHandle
        /// requests GenericRead | GenericWrite.
        /// </summary>
        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        /// <summary>
        /// Share-mode bits; None gives the opener exclusive access.
        /// </summary>
        [Flags]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// Not a flags enum: CreateFile takes exactly one of these values, and OpenExisting fails
        /// instead of creating when the path does not exist.
        /// </summary>
        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        /// <summary>
        /// Holds both file attribute bits in the low values and CreateFile flags in the high bits,
        /// because dwFlagsAndAttributes takes the two ORed together.
        /// </summary>
        [Flags]
        public enum EFileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        /// <summary>
        /// CharSet.Auto resolves to the Unicode CreateFileW on current Windows, so device paths are
        /// passed as wide strings; the call returns INVALID_HANDLE_VALUE on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, ref uint lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Used by GetBatteryTag, with one uint in for the wait time and one uint out for the tag.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref uint lpInBuffer, uint nInBufferSize, ref uint lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Used for IOCTL_BATTERY_QUERY_INFORMATION when the reply is the fixed BATTERY_INFORMATION
        /// struct; the ref parameters are copied to native memory and back.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref SetupApi.BATTERY_QUERY_INFORMATION batteryQueryInfo, uint nInBufferSize, ref SetupApi.BATTERY_INFORMATION batteryInfo, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Used for IOCTL_BATTERY_QUERY_STATUS, with the tag going in and the live status coming
        /// out.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref SetupApi.BATTERY_WAIT_STATUS batteryWaitStatus, uint nInBufferSize, ref SetupApi.BATTERY_STATUS batteryInfo, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref SetupApi.BATTERY_QUERY_INFORMATION batteryQueryInfo, uint nInBufferSize, ref uint estimatedTime, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Used for string levels such as the serial number and unique ID; the native side writes a
        /// wide string into the builder's buffer, and nOutBufferSize is a byte count.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref SetupApi.BATTERY_QUERY_INFORMATION batteryQueryInfo,
                                                  uint nInBufferSize, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder text, uint nOutBufferSize,
                                                  out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref SetupApi.BATTERY_QUERY_INFORMATION batteryQueryInfo, uint nInBufferSize, ref SetupApi.BATTERY_MANUFACTURE_DATE batteryInfo, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);


        /// <summary>
        /// Returns nonzero on success and zero on failure; it is declared without SetLastError, so
        /// GetLastWin32Error is not reliable after it.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int CloseHandle(IntPtr hObject);

        /// <summary>
        /// This overload is told apart by its int parameters and ref SECURITY_ATTRIBUTES; it has no
        /// SetLastError and returns the handle as an int.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, ref SECURITY_ATTRIBUTES lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32")]
        public static extern int CreateFileMapping(IntPtr hFile, ref SECURITY_ATTRIBUTES lpFileMappigAttributes, int flProtect, int dwMaximumSizeHigh, int dwMaximumSizeLow, string lpName);

        [DllImport("kernel32")]
        public static extern int DeviceIoControl(IntPtr hDevice, int dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, ref OVERLAPPED lpOverlapped);

        /// <summary>
        /// Classic Win32 path length limit, counted in characters.
        /// </summary>
        public const int MAX_PATH = 260;
        /// <summary>
        /// IOCTLs
        /// </summary>
        public const uint IOCTL_BATTERY_QUERY_TAG = 0x294040u;
        /// <summary>
        /// IOCTL codes passed as dwIoControlCode, each sent with the buffer types its query
        /// expects: TAG with a uint in and out, INFORMATION with BATTERY_QUERY_INFORMATION in, and
        /// STATUS with BATTERY_WAIT_STATUS in and BATTERY_STATUS out.
        /// </summary>
        public const uint IOCTL_BATTERY_QUERY_INFORMATION = 0x294044u;
        public const uint IOCTL_BATTERY_QUERY_STATUS = 0x29404Cu;
    }
}
