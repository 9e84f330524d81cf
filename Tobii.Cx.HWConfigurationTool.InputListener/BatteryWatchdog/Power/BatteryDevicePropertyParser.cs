using System.Text;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Turns the raw fields of the battery IOCTL records into the values of BatteryDeviceInformation
    /// and BatteryDeviceStatus.
    /// </summary>
    public static class BatteryDevicePropertyParser
    {
        private const uint BATTERY_SYSTEM_BATTERY = 0x80000000;
        private const byte BATTERY_TECHNOLOGY_RECHARGEABLE = 1;
        private const uint BATTERY_UNKNOWN_CAPACITY = 0xFFFFFFFF;
        private const uint BATTERY_UNKNOWN_VOLTAGE = 0xFFFFFFFF;
        private const int BATTERY_UNKNOWN_RATE = unchecked((int)0x80000000);

        public static bool ParseCapabilities(uint capabilities)
        {
            return (capabilities & BATTERY_SYSTEM_BATTERY) != 0;
        }

        /// <summary>
        /// Four ASCII characters, e.g. "LION" or "PbAc", not always zero terminated.
        /// </summary>
        public static string ParseChemistry(byte[] chemistry)
        {
            return chemistry == null ? string.Empty : Encoding.ASCII.GetString(chemistry).TrimEnd('\0');
        }

        public static int ParseCriticalBias(uint criticalBias)
        {
            return (int)criticalBias;
        }

        public static int ParseCycleCount(uint cycleCount)
        {
            return (int)cycleCount;
        }

        public static int ParseDefaultAlert(uint defaultAlert)
        {
            return (int)defaultAlert;
        }

        public static int ParseDesignedCapacity(uint designedCapacity)
        {
            return (int)designedCapacity;
        }

        public static int ParseFullChargedCapacity(uint fullChargedCapacity)
        {
            return (int)fullChargedCapacity;
        }

        public static bool ParseTechnology(byte technology)
        {
            return technology == BATTERY_TECHNOLOGY_RECHARGEABLE;
        }

        /// <summary>
        /// "NA" when the driver gave an empty serial number.
        /// </summary>
        public static string ParseSerialNumber(StringBuilder text)
        {
            string serialNumber = text.ToString().Trim();
            return serialNumber.Length == 0 ? "NA" : serialNumber;
        }

        /// <summary>
        /// The driver's unknown markers (all ones, or the sign bit alone for the rate) read as 0.
        /// </summary>
        public static int ParseCapacity(uint capacity)
        {
            return capacity == BATTERY_UNKNOWN_CAPACITY ? 0 : (int)capacity;
        }

        public static BatteryPowerState ParsePowerState(uint powerState)
        {
            return (BatteryPowerState)powerState;
        }

        public static int ParseRate(int rate)
        {
            return rate == BATTERY_UNKNOWN_RATE ? 0 : rate;
        }

        public static int ParseVoltage(uint voltage)
        {
            return voltage == BATTERY_UNKNOWN_VOLTAGE ? 0 : (int)voltage;
        }
    }
}
