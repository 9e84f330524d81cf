/*
 * Abstracts the serial port that carries power board commands: it is opened and closed, configured
 * with the standard System.IO.Ports settings, written with commands, and reports finished commands
 * through CommandCompleted.
 */
namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;
    using System.IO.Ports;

    internal interface IPowerBoardPort : IDisposable
    {
        int ResponseTimeoutSeconds { get; set; }
        bool IsDisposed { get; }

        void Open();
        bool IsOpen { get; }
        void Close();
        /// <summary>
        /// Command arguments are integers in a params array; serial numbers and firmware lines have
        /// their own write methods because they carry text.
        /// </summary>
        void Write(string cmd, params int[] args);
        void WriteSerialNumber(string cmd, string serial);
        void WriteFirmwareUpgrade(string cmd, int lineNumber, string content);
        long LostMessageCount { get; }
        void ClearLostMessageCount();
        void ClearRxQueue();

        // PowerBoard configurations
        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
        bool IsChecksumEnabled { get; set; }

        // events
        event EventHandler<PortCommandEventArgs> CommandCompleted;
    }
}
