/*
 * Checks whether an integer lies strictly within a fixed tolerance of a fixed value, both set once
 * in the constructor and never changed afterwards.
 */
using System;
namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog {
    public class IsWithinComposite {
        private readonly int _value;
        private readonly int _tolerance;

        public IsWithinComposite(int value, int tolerance) {
            _value = value;
            _tolerance = tolerance;
        }

        /// <summary>
        /// A tolerance of zero or less makes every candidate fail, because an absolute difference
        /// is never negative.
        /// </summary>
        public bool Of(int candidate) {
            // Strict bound: with _value 100 and _tolerance 5, 105 fails and 104 passes.
            return Math.Abs(candidate - _value) < _tolerance;
        }
    }
}
