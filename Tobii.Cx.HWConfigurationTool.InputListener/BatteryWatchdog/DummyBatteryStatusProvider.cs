using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// Plays a timeline file of battery readings, counted from the provider's creation. One reading
    /// per line: "seconds-from-start;capacity mAh;rate mW;power state", the power state a
    /// BatteryPowerState name or several joined by commas (e.g. "OnLine, Charging"). Blank lines
    /// and lines starting with '#' are skipped. A reading holds until the next one's time; before
    /// the first reading's time the first holds. A power state None takes the dummy battery out.
    /// </summary>
    public class DummyBatteryStatusProvider : IBatteryStatusProvider
    {
        private readonly List<TimeSpan> _times = new List<TimeSpan>();
        private readonly List<BatteryDeviceStatus> _readings = new List<BatteryDeviceStatus>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>
        /// Throws FormatException, naming the file and line, for a line that cannot be read.
        /// </summary>
        public DummyBatteryStatusProvider(string timelineFile)
        {
            string[] lines = File.ReadAllLines(timelineFile);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                string[] fields = line.Split(';');
                try
                {
                    if (fields.Length != 4)
                    {
                        throw new FormatException("Expected 4 fields separated by ';'.");
                    }

                    TimeSpan time = TimeSpan.FromSeconds(double.Parse(fields[0], CultureInfo.InvariantCulture));
                    var reading = new BatteryDeviceStatus
                    {
                        Capacity = int.Parse(fields[1], CultureInfo.InvariantCulture),
                        Rate = int.Parse(fields[2], CultureInfo.InvariantCulture),
                        PowerState = (BatteryPowerState)Enum.Parse(typeof(BatteryPowerState), fields[3], true)
                    };

                    // Kept in time order, so a file need not be sorted.
                    int index = _times.FindLastIndex(t => t <= time) + 1;
                    _times.Insert(index, time);
                    _readings.Insert(index, reading);
                }
                catch (Exception exception)
                {
                    throw new FormatException(string.Format("{0}, line {1}: {2}", timelineFile, i + 1, exception.Message), exception);
                }
            }
        }

        public BatteryDeviceStatus GetStatus(BatteryDevice battery)
        {
            return GetStatusAt(_clock.Elapsed);
        }

        /// <summary>
        /// The reading in force at the given time from start; an empty timeline reads as None.
        /// </summary>
        public BatteryDeviceStatus GetStatusAt(TimeSpan elapsed)
        {
            if (_readings.Count == 0)
            {
                return new BatteryDeviceStatus();
            }

            int index = Math.Max(_times.FindLastIndex(t => t <= elapsed), 0);
            BatteryDeviceStatus reading = _readings[index];
            return new BatteryDeviceStatus { Capacity = reading.Capacity, Rate = reading.Rate, PowerState = reading.PowerState };
        }
    }
}
