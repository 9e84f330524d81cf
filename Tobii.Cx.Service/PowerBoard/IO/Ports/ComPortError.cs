/*
 * Lists serial-port error conditions as bit flags, so several conditions can be reported in one
 * value.
 */
namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;

    [Flags]
    public enum ComPortError
    {
        /// <summary>
        /// Zero means no bit is set; every other member owns one bit, so RxParity | RxTimeout is 64
        /// + 128 = 192 and a single value reports both.
        /// </summary>
        None                = 0,
        TxTimeout           = (1 << 0),
        TxFailed            = (1 << 1),
        TxFull              = (1 << 2),
        RxFraming           = (1 << 3),
        RxOverrun           = (1 << 4),
        RxOverflow          = (1 << 5),
        RxParity            = (1 << 6),
        RxTimeout           = (1 << 7),
        RxFailed            = (1 << 8),
        RxMsgFrame          = (1 << 9),
        RxChecksum          = (1 << 10),
        RxBufferOverFlow    = (1 << 11),
        PortPinChanged      = (1 << 12),
        PortClosed          = (1 << 13),
        RxMsgFramePrevMsg   = (1 << 14)
    }
}
