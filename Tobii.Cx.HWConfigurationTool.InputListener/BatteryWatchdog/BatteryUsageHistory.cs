using System;
using System.Collections.Generic;
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// The capacities of one battery over the last sampleDepth polls: the reference capacity taken
    /// sampleDepth polls ago and every sample since, so sampleDepth changes in all.
    /// </summary>
    public class BatteryUsageHistory
    {
        private readonly int _sampleDepth;
        private readonly Queue<int> _capacities = new Queue<int>();

        public BatteryUsageHistory(int sampleDepth)
        {
            _sampleDepth = sampleDepth;
        }

        /// <summary>
        /// False until sampleDepth polls have passed since the first sample, so a battery is not
        /// judged on a shorter window.
        /// </summary>
        public bool HasValidReferenceCapacity
        {
            get { return _capacities.Count > _sampleDepth; }
        }

        /// <summary>
        /// The sum of the absolute changes between consecutive samples in the window; 0 when the
        /// capacity has not moved.
        /// </summary>
        public double AbsCapacityDeltaSum
        {
            get
            {
                int[] capacities = _capacities.ToArray();
                double sum = 0;
                for (int i = 1; i < capacities.Length; i++)
                {
                    sum += Math.Abs(capacities[i] - capacities[i - 1]);
                }

                return sum;
            }
        }

        /// <summary>
        /// Adds the reading's capacity; the oldest sample drops out once the window is full.
        /// </summary>
        public void Sample(BatteryDeviceStatus status)
        {
            _capacities.Enqueue(status.Capacity);
            while (_capacities.Count > _sampleDepth + 1)
            {
                _capacities.Dequeue();
            }
        }
    }
}
