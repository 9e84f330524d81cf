using System;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Rounds to the nearest int, e.g. a TimeSpan's TotalMilliseconds for Monitor.Wait.
        /// </summary>
        public static int ToInt32(this double value)
        {
            return Convert.ToInt32(value);
        }
    }
}
