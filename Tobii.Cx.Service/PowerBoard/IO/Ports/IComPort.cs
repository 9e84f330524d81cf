namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// A framed serial port: Write sends one message as "$message;", Read returns the next
    /// message received, waiting for one when none is queued.
    /// </summary>
    public interface IComPort : IDisposable
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        string Read();
        void Write(string command);
        bool DataAvailable { get; }
        ComPortError GetLastError();
        void ClearLastError();
        void ClearRxQueue();
        long LostMessageCount { get; }
        void ClearLostMessageCount();
        bool ChecksumEnabled { get; set; }

        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
    }
}
