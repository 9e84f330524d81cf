/*
 * Frame delimiter bytes and the overhead counts ComPort uses to build frames and to work out
 * received message lengths.
 */
using System;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    class ComPortConstants
    {
        public const Byte StxByte = 0x24; // $
        public const Byte EtxByte = 0x3B; // ;
        public const Byte HeadOverhead = 0x01; // STX
        public const Byte TailOverhead = 0x01; // ETX
        /// <summary>
        /// Two hex characters of checksum, counted only when checksum is enabled.
        /// </summary>
        public const Byte ChksumOverHead = 0x02;
    }
}
