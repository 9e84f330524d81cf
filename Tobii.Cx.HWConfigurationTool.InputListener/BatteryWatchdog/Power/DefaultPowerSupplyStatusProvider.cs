/*
 * Tells whether the machine runs on mains power by calling GetSystemPowerStatus every time the
 * property is read. Nothing is cached, so each answer reflects the moment of the read.
 */
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Win32;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power
{
    /// <summary>
    /// Reads the AC line status of the system power status on each query.
    /// </summary>
    public class DefaultPowerSupplyStatusProvider : IPowerSupplyStatusProvider
    {
        public PowerSupplyStatus PowerSupplyStatus
        {
            get
            {
                SystemPower.SYSTEM_POWER_STATUS status;
                // A failed query gives Unknown rather than an exception.
                if (!SystemPower.GetSystemPowerStatus(out status))
                {
                    return PowerSupplyStatus.Unknown;
                }

                switch (status.ACLineStatus)
                {
                    case SystemPower.AC_LINE_OFFLINE:
                        return PowerSupplyStatus.Offline;
                    case SystemPower.AC_LINE_ONLINE:
                        return PowerSupplyStatus.Online;
                    // Any other AC line value that Windows reports also maps to Unknown.
                    default:
                        return PowerSupplyStatus.Unknown;
                }
            }
        }
    }
}
