using System;
namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog {
    public class IsWithinComposite {
        private readonly int _x;
        private readonly int _y;

        public IsWithinComposite(int x, int y) {
            _x = x;
            _y = y;
        }

        public bool Of(int z) {
            // Strict bound: with _x 100 and _y 5, 105 fails and 104 passes.
            return Math.Abs(z - _x) < _y;
        }
    }
}
