/*
 * Lists the batteries Windows reports and reads each one's tag, static information, status, serial
 * number and unique ID. EnumerateBatteryDeviceInformationSet walks the SetupAPI battery interface
 * set to get each device path, then passes that path to the per-battery helpers. Each helper opens
 * its own handle on the path with CreateFile, sends one DeviceIoControl query and closes the
 * handle again, so no handle is shared between calls. The tag is fetched first because every later
 * query carries it, and raw results go through BatteryDevicePropertyParser before they are stored.
 * MaxSystemBatteryCount is the only shared state and caps how many interface indices are tried.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// This class provides a number of static methods to access 
    /// the System properties related to batteries.
    /// </summary>
    public static class DeviceManager
    {
        #region MaxSystemBatteryCount

        /// <summary>
        /// Static and shared by every caller, so a change affects all later enumerations; the
        /// default of 10 means indices 0 to 9 are tried.
        /// </summary>
        private static int _maxSystemBatteryCount = 10;
        public static int MaxSystemBatteryCount
        {
            get { return _maxSystemBatteryCount; }
            set { _maxSystemBatteryCount = value; }
        }
        #endregion
        /// <summary>
        /// Returns one BatteryDevice per battery interface found, in enumeration order, or an empty
        /// list if the interface set cannot be opened or holds no batteries.
        /// </summary>
        public static List<BatteryDevice> EnumerateBatteryDeviceInformationSet()
        {
            // MaxSystemBatteryCount is also the initial capacity, so a negative value makes this
            // constructor throw ArgumentOutOfRangeException before any native call; zero gives an
            // empty list because the loop never runs.
            var batteries = new List<BatteryDevice>(MaxSystemBatteryCount);

            IntPtr deviceList = GetDeviceHandle();

            if (deviceList != Win32Defs.INVALID_HANDLE_VALUE)
            {
                // With two batteries and the default of 10, indices 0 and 1 succeed, index 2 fails
                // with ERROR_NO_MORE_ITEMS and the loop stops; a failure with any other error
                // skips only that index.
                for (uint index = 0; index < MaxSystemBatteryCount; index++)
                {
                    // cbSize must be set to the struct's marshalled size before the API will fill
                    // it.
                    var deviceInterfaceData = new SetupApi.SP_DEVICE_INTERFACE_DATA { cbSize = (uint) Marshal.SizeOf(typeof (SetupApi.SP_DEVICE_INTERFACE_DATA)) };
                    uint requiredLength;

                    if (SetupApi.SetupDiEnumDeviceInterfaces(deviceList, IntPtr.Zero, ref SetupApi.GUID_DEVCLASS_BATTERY, index, ref deviceInterfaceData))
                    {
                        // The first call passes no buffer so that it fails and reports
                        // requiredLength; only the expected ERROR_INSUFFICIENT_BUFFER leads on to
                        // the real query, and any other error skips this index.
                        SetupApi.SetupDiGetDeviceInterfaceDetail(deviceList, ref deviceInterfaceData, IntPtr.Zero, 0, out requiredLength, IntPtr.Zero);
                        if (Marshal.GetLastWin32Error() == ERROR.ERROR_INSUFFICIENT_BUFFER)
                        {
                            // Here cbSize describes the native fixed header rather than the
                            // managed struct, and that header size differs between 64-bit and
                            // 32-bit processes.
                            var deviceInterfaceDetailData = new SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA { cbSize = (uint)(Environment.Is64BitProcess ? 8 : 6) };
                            if (SetupApi.SetupDiGetDeviceInterfaceDetail(deviceList, ref deviceInterfaceData, ref deviceInterfaceDetailData, requiredLength, out requiredLength, IntPtr.Zero))
                            {
                                string devicePath = deviceInterfaceDetailData.DevicePath;

                                // The tag is read first because the information, serial, status
                                // and unique ID queries all take it.
                                uint batteryTag = GetBatteryTag(devicePath);

                                BatteryDeviceInformation information = GetBatteryInformation(devicePath, batteryTag);
                                string serialNumber = GetSerialNumber(devicePath, batteryTag);

                                // Status and UniqueId are queried inside this initializer, each
                                // opening and closing its own handle.
                                var batteryDevice = new BatteryDevice
                                {
                                    BatteryTag = batteryTag,
                                    DevicePath = devicePath,
                                    Information = information,
                                    Status = GetBatteryStatus(devicePath, batteryTag),
                                    UniqueId = GetBatteryUniqueId(devicePath, batteryTag),
                                    SerialNumber = serialNumber
                                };

                                batteries.Add(batteryDevice);
                            }
                            else
                            {
                                Marshal.GetLastWin32Error();
                            }
                        }
                    }
                    else
                    {
                        if (Marshal.GetLastWin32Error() == ERROR.ERROR_NO_MORE_ITEMS)
                        {
                            break;
                        }
                    }
                }
            }

            // Releases the device information set from SetupDiGetClassDevs once the loop ends and
            // every device path has been used.
            SetupApi.SetupDiDestroyDeviceInfoList(deviceList);

            return batteries;
        }

        /// <summary>
        /// Opens the battery, sends IOCTL_BATTERY_QUERY_INFORMATION with the given tag and maps
        /// each raw field through BatteryDevicePropertyParser. If the handle cannot be opened or
        /// the query fails, a default-constructed BatteryDeviceInformation is returned.
        /// </summary>
        public static BatteryDeviceInformation GetBatteryInformation(string devicePath, uint batteryTag)
        {
            var information = new BatteryDeviceInformation();

            IntPtr batterDeviceHandle = GetBatteryHandle(devicePath);
            if (batterDeviceHandle == Win32Defs.INVALID_HANDLE_VALUE)
            {
                return information;
            }
            var batteryInfo = new SetupApi.BATTERY_INFORMATION();
            // InformationLevel is not set here, so it keeps its enum default of zero.
            var batteryQueryInfo = new SetupApi.BATTERY_QUERY_INFORMATION { BatteryTag = batteryTag };
            uint requiredLength;

            if (Kernel.DeviceIoControl(batterDeviceHandle, Kernel.IOCTL_BATTERY_QUERY_INFORMATION, ref batteryQueryInfo, (uint)Marshal.SizeOf(batteryQueryInfo), ref batteryInfo, (uint)Marshal.SizeOf(batteryInfo), out requiredLength, IntPtr.Zero))
            {
                information.IsSystemBattery = BatteryDevicePropertyParser.ParseCapabilities(batteryInfo.Capabilities);
                information.Chemistry = BatteryDevicePropertyParser.ParseChemistry(batteryInfo.Chemistry);
                information.CriticalBias = BatteryDevicePropertyParser.ParseCriticalBias(batteryInfo.CriticalBias);
                information.CycleCount = BatteryDevicePropertyParser.ParseCycleCount(batteryInfo.CycleCount);
                information.DefaultAlert1 = BatteryDevicePropertyParser.ParseDefaultAlert(batteryInfo.DefaultAlert1);
                information.DefaultAlert2 = BatteryDevicePropertyParser.ParseDefaultAlert(batteryInfo.DefaultAlert2);
                information.DesignedCapacity = BatteryDevicePropertyParser.ParseDesignedCapacity(batteryInfo.DesignedCapacity);
                information.FullChargedCapacity = BatteryDevicePropertyParser.ParseFullChargedCapacity(batteryInfo.FullChargedCapacity);
                information.IsRechargeable = BatteryDevicePropertyParser.ParseTechnology(batteryInfo.Technology);
            }

            // The handle is closed whether or not the query succeeded.
            Kernel.CloseHandle(batterDeviceHandle);

            return information;
        }

        /// <summary>
        /// Same query as GetBatteryInformation but at the BatterySerialNumber level, reading a wide
        /// string into a StringBuilder. Returns "NA" when the handle cannot be opened or the query
        /// fails, otherwise whatever ParseSerialNumber makes of the text.
        /// </summary>
        private static string GetSerialNumber(string devicePath, uint batteryTag)
        {
            IntPtr batterDeviceHandle = GetBatteryHandle(devicePath);
            if (batterDeviceHandle == Win32Defs.INVALID_HANDLE_VALUE)
            {
                return "NA";
            }
            var batteryQueryInfo = new SetupApi.BATTERY_QUERY_INFORMATION { BatteryTag = batteryTag };
            batteryQueryInfo.InformationLevel = SetupApi.BatteryInformationLevel.BatterySerialNumber;

            // 256 is both the builder's capacity and the output size passed to DeviceIoControl
            // below.
            var text = new StringBuilder(256);
            uint requiredLength;
            string result = "NA";
            if (Kernel.DeviceIoControl(batterDeviceHandle, Kernel.IOCTL_BATTERY_QUERY_INFORMATION, ref batteryQueryInfo, (uint)Marshal.SizeOf(batteryQueryInfo), text, 256, out requiredLength, IntPtr.Zero))
            {
                result = BatteryDevicePropertyParser.ParseSerialNumber(text);
            }

            Kernel.CloseHandle(batterDeviceHandle);
            return result;
        }

        /// <summary>
        /// Sends IOCTL_BATTERY_QUERY_STATUS with a BATTERY_WAIT_STATUS that carries the tag, then
        /// parses capacity, power state, rate and voltage from the reply. If the query fails, the
        /// default-constructed status is returned.
        /// </summary>
        public static BatteryDeviceStatus GetBatteryStatus(string devicePath, uint batteryTag)
        {
            IntPtr batterDeviceHandle = GetBatteryHandle(devicePath);
            var status = new BatteryDeviceStatus();

            // Fields other than BatteryTag keep their default values of zero.
            var batteryWaitStatus = new SetupApi.BATTERY_WAIT_STATUS { BatteryTag = batteryTag };
            var batteryStatus = new SetupApi.BATTERY_STATUS();
            uint requiredLength;

            if (Kernel.DeviceIoControl(batterDeviceHandle, Kernel.IOCTL_BATTERY_QUERY_STATUS, ref batteryWaitStatus, (uint)Marshal.SizeOf(batteryWaitStatus), ref batteryStatus, (uint)Marshal.SizeOf(batteryStatus), out requiredLength, IntPtr.Zero))
            {
                status.Capacity = BatteryDevicePropertyParser.ParseCapacity(batteryStatus.Capacity);
                status.PowerState = BatteryDevicePropertyParser.ParsePowerState(batteryStatus.PowerState);
                status.Rate = BatteryDevicePropertyParser.ParseRate(batteryStatus.Rate);
                status.Voltage = BatteryDevicePropertyParser.ParseVoltage(batteryStatus.Voltage);
            }

            Kernel.CloseHandle(batterDeviceHandle);

            return status;
        }

        /// <summary>
        /// Asks the battery for its tag, passing a wait time of 0 as the input buffer. If the call
        /// fails the tag stays 0, and that value is returned and passed on to the later queries.
        /// </summary>
        private static uint GetBatteryTag(string devicePath)
        {
            IntPtr batterDeviceHandle = GetBatteryHandle(devicePath);
            uint batteryTag = 0;
            uint waitTime = 0;
            uint dataLength;
            Kernel.DeviceIoControl(batterDeviceHandle, Kernel.IOCTL_BATTERY_QUERY_TAG, ref waitTime, (uint)Marshal.SizeOf(waitTime), ref batteryTag, (uint)Marshal.SizeOf(batteryTag), out dataLength, IntPtr.Zero);
            Kernel.CloseHandle(batterDeviceHandle);

            return batteryTag;
        }

        /// <summary>
        /// Reads the battery's unique ID string at the BatteryUniqueID level; unlike
        /// GetSerialNumber, it returns an empty string on failure and applies no parser.
        /// </summary>
        private static string GetBatteryUniqueId(string devicePath, uint batteryTag)
        {
            IntPtr batterDeviceHandle = GetBatteryHandle(devicePath);

            var uniqueId = new StringBuilder(256);
            string result = string.Empty;
            var batteryQueryInfo = new SetupApi.BATTERY_QUERY_INFORMATION
            {
                InformationLevel = SetupApi.BatteryInformationLevel.BatteryUniqueID,
                BatteryTag = batteryTag
            };
            
            uint requiredLength;

            if (Kernel.DeviceIoControl(batterDeviceHandle, Kernel.IOCTL_BATTERY_QUERY_INFORMATION, ref batteryQueryInfo, (uint)Marshal.SizeOf(batteryQueryInfo), uniqueId, 256, out requiredLength, IntPtr.Zero))
            {
                //Convert to string...
                result = uniqueId.ToString();
            }

            Kernel.CloseHandle(batterDeviceHandle);
            return result;
        }

        /// <summary>
        /// Opens the SetupAPI set of present devices that expose the battery interface class; the
        /// caller must release it with SetupDiDestroyDeviceInfoList.
        /// </summary>
        private static IntPtr GetDeviceHandle()
        {
            return SetupApi.SetupDiGetClassDevs(ref SetupApi.GUID_DEVCLASS_BATTERY, 0, IntPtr.Zero, SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_DEVICEINTERFACE);
        }

        /// <summary>
        /// Opens a device path for reading and writing, sharing read and write so other handles to
        /// the battery can coexist. Returns INVALID_HANDLE_VALUE on failure, and every caller
        /// closes the result with CloseHandle.
        /// </summary>
        private static IntPtr GetBatteryHandle(string devicePath)
        {
            return Kernel.CreateFile(devicePath, Kernel.EFileAccess.GenericRead | Kernel.EFileAccess.GenericWrite, Kernel.EFileShare.Read | Kernel.EFileShare.Write, IntPtr.Zero, Kernel.ECreationDisposition.OpenExisting, Kernel.EFileAttributes.Normal, IntPtr.Zero);
        }
    }
}
