/*
 * Defines a command that runs with integer arguments, a firmware line or a serial string, and
 * numbers the board actions.
 */
namespace Tobii.Cx.Service.PowerBoard
{
    public interface IPowerBoardCommand
    {
        void Execute(params int[] args);
        void ExecuteFirmwareUpgrade(int lineNumber, string content);        
        void ExecuteSetSerialCommand(string serial);
    }

    public enum PowerBoardAction
    {
        /// <summary>
        /// Later members count up from zero, so FirmwareUpgrade is 8.
        /// </summary>
        StoreSettings = 0x00,
        RecallSettings,
        ReadEEProm,
        WriteEEProm,
        GsmIgnite,
        GsmKill,
        ReadAndClearPowerMeter,
        PushReset,
        FirmwareUpgrade
    };
}
