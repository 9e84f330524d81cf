/*
 * Bit flags for why a board command failed, set by PowerBoardPort's command thread.
 */
namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    [System.Flags]
    public enum PortCommandError : byte
    {
        None = 0x00,
        ErrorInTx = 0x01,
        NoResponse = 0x02,
        /// <summary>
        /// Alias that shares its bit with ErrorInTx.
        /// </summary>
        CommandFailed = ErrorInTx,
        /// <summary>
        /// Alias that shares its bit with NoResponse.
        /// </summary>
        ResponseFailed = NoResponse,
        UnknownResponse = 0x04,
    }
}
