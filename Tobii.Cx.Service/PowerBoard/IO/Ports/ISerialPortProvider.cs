/*
 * Lets the service drive its serial line through any implementation of these SerialPort-shaped
 * members, PowerBoardStandIn among them; being IDisposable, a provider can be released with using
 * or Dispose.
 */
namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// The serial line under a ComPort: the members of System.IO.Ports.SerialPort that it uses.
    /// </summary>
    public interface ISerialPortProvider : IDisposable
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        void Write(byte[] buffer, int offset, int count);
        /// <summary>
        /// Returns how many bytes were copied into buffer, which may be fewer than count;
        /// BytesToRead tells how many are waiting.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);
        int BytesToRead { get; }

        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
        int ReadTimeout { get; set; }

        event SerialDataReceivedEventHandler DataReceived;
        event SerialErrorReceivedEventHandler ErrorReceived;
        event SerialPinChangedEventHandler PinChanged;
    }
}
