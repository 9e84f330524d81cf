/*
 * Reports a power supply status that never changes, taken from the state given at construction.
 * Offline and Online map to the matching status, and every other state maps to Unknown.
 */
using Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog.Power;

namespace Tobii.Cx.HWConfigurationTool.InputListener.BatteryWatchdog
{
    /// <summary>
    /// Reports the fixed mains state given in the App.config setting DummyPowerSupplyState.
    /// </summary>
    public class DummyPowerSupplyStatusProvider : IPowerSupplyStatusProvider
    {
        private readonly PowerSupplyState _state;

        public DummyPowerSupplyStatusProvider(PowerSupplyState state)
        {
            _state = state;
        }

        public PowerSupplyStatus PowerSupplyStatus
        {
            get
            {
                switch (_state)
                {
                    case PowerSupplyState.Offline:
                        return PowerSupplyStatus.Offline;
                    case PowerSupplyState.Online:
                        return PowerSupplyStatus.Online;
                    // This covers every state other than Offline and Online, including any cast
                    // number that has no name.
                    default:
                        return PowerSupplyStatus.Unknown;
                }
            }
        }
    }
}
