/*
 * Sends ASCII commands over a serial provider and turns the incoming byte stream back into whole
 * messages. Each outgoing command is framed as STX, the message, an optional two-character hex
 * checksum and ETX. Received bytes come in on the provider's DataReceived event and pass through a
 * two-state parser. That parser pushes each valid message body onto a queue, which Read drains.
 * Write failures, parse failures and the provider's ErrorReceived events are OR-ed into one error
 * value; callers poll it with GetLastError and reset it with ClearLastError. Port settings are
 * only held in fields until Open copies them to a closed provider.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Tobii.Cx.Common;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    // protocol: $<MSG><Checksum>;

    internal class ComPort : IComPort
    {
        /// <summary>
        /// Supplied by the caller. This class subscribes to its three events in the constructor and
        /// disposes it in CleanUp.
        /// </summary>
        private readonly ISerialPortProvider _port;
        /// <summary>
        /// Serialises Open, Close, Write, the receive handler's read and CleanUp against each
        /// other. This keeps a write from interleaving with a read of the buffered bytes.
        /// </summary>
        private readonly object _portLock = new object();
        /// <summary>
        /// Guards _lastError. SetLastError is called from the receive and error event handlers as
        /// well as from callers' threads.
        /// </summary>
        private readonly object _errorLock = new object();
        /// <summary>
        /// Reader/writer lock for _checksumEnabled, which is read on every write and on every
        /// received frame.
        /// </summary>
        private readonly ReaderWriterLock _checksumLock;
        /// <summary>
        /// Per pin-change type, how many times the PinChanged event has fired.
        /// </summary>
        private readonly Dictionary<SerialPinChange, Int32> pinChangedEventCounter = new Dictionary<SerialPinChange, Int32>();
        /// <summary>
        /// Per pin-change type, how many warnings have been logged so far. The next warning is due
        /// when the fire count reaches 10 to that power.
        /// </summary>
        private readonly Dictionary<SerialPinChange, Int32> pinChangedEventLogCounter = new Dictionary<SerialPinChange, Int32>();
        /// <summary>
        /// Holds complete message bodies, without STX, checksum or ETX, until Read takes them.
        /// </summary>
        private readonly BlockingQueue _rxQueue;
        /// <summary>
        /// Number of frames the parser dropped. It is changed with Interlocked because the receive
        /// handler and callers reach it from different threads.
        /// </summary>
        private Int64 _lostMessageCount;

        #region Members

        #region Port Rx handling

        // Rx states
        private enum RxState : byte
        {
            /// <summary>
            /// Bytes are discarded until an STX byte starts a frame.
            /// </summary>
            WaitSTX = 0,
            /// <summary>
            /// Every byte is stored until ETX ends the frame; a new STX here restarts the frame.
            /// </summary>
            WaitETX
        }
        /// <summary>
        /// Fixed-size receive accumulator in which Index is the next free slot. Index is a Byte and
        /// capacity is 255, so the overflow check in the receive handler fires at 255 before Index
        /// could wrap to 0.
        /// </summary>
        private struct Buffer
        {
            public Byte Index;
            public readonly Byte[] Data;

            public Buffer(Int32 capacity)
            {
                Data = new Byte[capacity];
                Index = 0x00;
            }
        }
        /// <summary>
        /// Kept between DataReceived events, so a frame split across several reads is finished by
        /// later events.
        /// </summary>
        private RxState _rxState;
        /// <summary>
        /// Held as a field, not a property, so the handler's Index++ and Data writes change the
        /// stored struct itself rather than a copy.
        /// </summary>
        private Buffer _rxBuffer;

        #endregion

        #region Protocol/Port settings

        /// <summary>
        /// Set on the first CleanUp, so later calls from Dispose or the finalizer do nothing.
        /// </summary>
        private Boolean _disposed;
        private String _portName;
        private Int32 _baudrate;
        private Parity _parity;
        private Int32 _dataBits;
        private StopBits _stopbits;
        /// <summary>
        /// When true, every frame in both directions carries two hex checksum characters before
        /// ETX.
        /// </summary>
        private Boolean _checksumEnabled;

        /// <summary>
        /// Bitwise OR of every error recorded since the last ClearLastError.
        /// </summary>
        private ComPortError _lastError;

        #endregion

        #endregion

        #region Init/Cleanup

        public ComPort(ISerialPortProvider port)
        {
            _port = port;
            _checksumLock = new ReaderWriterLock();
            // The parser enqueues each accepted message body here; Read and DataAvailable consult
            // it.
            _rxQueue = new BlockingQueue(64);

            // Rx buffer
            _rxBuffer = new Buffer(0xFF);

            // Default port values
            _portName = "COM1";
            // Defaults are 9600 baud, no parity, 8 data bits and one stop bit. They apply unless
            // the IComPort setters change them before Open.
            _baudrate = 9600;
            _parity = Parity.None;
            _dataBits = 8;
            _stopbits = StopBits.One;

            // Handlers are attached once and never detached here. With SerialPort behind the
            // provider these events arrive on a secondary thread, concurrently with callers.
            _port.ErrorReceived += OnSerialErrorReceived;
            _port.DataReceived += OnSerialDataReceived;
            _port.PinChanged += OnSerialPinChanged;
        }

        /// <summary>
        /// Dispose and the finalizer share CleanUp. Suppressing finalization means the provider is
        /// not closed a second time from the finalizer thread.
        /// </summary>
        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        ~ComPort()
        {
            CleanUp();
        }

        /// <summary>
        /// Closes and disposes the provider and disposes the receive queue under _portLock. Any
        /// exception is logged rather than thrown.
        /// </summary>
        private void CleanUp()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    // Port related elements
                    lock (_portLock)
                    {
                        if (_port != null)
                        {
                            // The provider is closed before it is disposed.
                            if (_port.IsOpen)
                            {
                                _port.Close();
                            }
                            _port.Dispose();
                        }

                        // Generic elements
                        _rxQueue.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    // Cleanup errors are logged, and _disposed stays true, so there is no retry.
                    Log.Error("Error in clean up", exc);
                }
            }
        }

        #endregion

        #region IPort implementation

        //
        // Methods
        //

        public void Open()
        {
            lock (_portLock)
            {
                // Settings are only pushed when the port is closed. Opening an already open port
                // does nothing, and changed settings wait for a Close and a new Open.
                if (!_port.IsOpen)
                {
                    _port.PortName = _portName;
                    _port.BaudRate = _baudrate;
                    _port.Parity = _parity;
                    _port.DataBits = _dataBits;
                    _port.StopBits = _stopbits;
                    // Exceptions from the provider's Open pass through to the caller uncaught.
                    _port.Open();
                }
            }
        }

        public void Close()
        {
            lock (_portLock)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }
            }
            // Errors from the closed session are cleared so they do not show up after the next
            // Open.
            ClearLastError();
        }

        public Boolean IsOpen
        {
            // Read without _portLock, so it can change right after it is checked.
            get { return _port.IsOpen; }
        }

        public String Read()
        {
            // Returns the oldest queued message body. PowerBoardPort only calls this after
            // DataAvailable reports a message.
            return (String)_rxQueue.Dequeue();
        }

        /// <summary>
        /// Only an empty or null command throws. Every other failure is recorded in the last error
        /// and logged, so callers must check GetLastError afterwards.
        /// </summary>
        public void Write(String command)
        {
            if (String.IsNullOrEmpty(command))
            {
                throw new ArgumentException("command");
            }

            Byte[] msg;
            Byte[] checksum;
            Byte[] packet;

            try
            {
                // Encoding.ASCII replaces characters outside ASCII with '?', and the checksum is
                // taken over those replaced bytes.
                msg = Encoding.ASCII.GetBytes(command);
                // The checksum covers only the message bytes, not STX or ETX.
                checksum = CalculateChecksum(ref msg);

                // Example with checksum on: "ABC" gives 1+3+2+1 = 7 bytes, "$ABCC6;". With
                // checksum off it gives 5 bytes, "$ABC;".
                packet = new Byte[1 + msg.Length + checksum.Length + 1]; // STX + MSG + CHECKSUM + ETX
                packet[0] = ComPortConstants.StxByte;
                packet[packet.Length - 1] = ComPortConstants.EtxByte;
                Array.Copy(msg, 0, packet, 1, msg.Length);
                Array.Copy(checksum, 0, packet, (1 + msg.Length), checksum.Length);

                lock (_portLock)
                {
                    if (_port.IsOpen)
                    {
                        _port.Write(packet, 0, packet.Length);
                    }
                    else
                    {
                        // Writing to a closed port throws nothing; it only records PortClosed.
                        SetLastError(ComPortError.PortClosed);
                    }
                }
            }
            catch (TimeoutException exc)
            {
                // Raised when the provider's write times out and recorded as TxTimeout. Any other
                // exception is recorded as TxFailed.
                SetLastError(ComPortError.TxTimeout);
                Log.Warn("Error in Write", exc);
            }
            catch (Exception exc)
            {
                SetLastError(ComPortError.TxFailed);
                Log.Warn("Error in Write", exc);
            }
        }

        //
        // Properties
        //

        public Boolean DataAvailable
        {
            // Conservative estimation
            get { return _rxQueue.Count > 0; }
        }

        /// <summary>
        /// Reads the accumulated flags under the lock without clearing them.
        /// </summary>
        public ComPortError GetLastError()
        {
            ComPortError error;
            lock (_errorLock)
            {
                error = _lastError;
            }
            return error;
        }

        public void ClearLastError()
        {
            lock (_errorLock)
            {
                _lastError = ComPortError.None;
            }
        }

        /// <summary>
        /// Drops received messages not yet read; the parser's partial frame is left untouched.
        /// </summary>
        public void ClearRxQueue()
        {
            _rxQueue.Clear();
        }

        //
        // IConfig implementation
        //

        #region IPortConfig implementation

        String IComPort.PortName
        {
            // These explicit IComPort settings only store values. They reach the provider at the
            // next Open of a closed port.
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }

        Int32 IComPort.BaudRate
        {
            get
            {
                return _baudrate;
            }
            set
            {
                _baudrate = value;
            }
        }

        Parity IComPort.Parity
        {
            get
            {
                return _parity;
            }
            set
            {
                _parity = value;
            }
        }

        Int32 IComPort.DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                _dataBits = value;
            }
        }

        StopBits IComPort.StopBits
        {
            get
            {
                return _stopbits;
            }
            set
            {
                _stopbits = value;
            }
        }

        #endregion

        public Boolean ChecksumEnabled
        {
            get
            {
                // Readers share the lock, so the receive handler and Write can both read the flag
                // at once.
                _checksumLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _checksumEnabled;
                }
                finally
                {
                    _checksumLock.ReleaseReaderLock();
                }
            }
            set
            {
                // The open check is made outside the lock. While the port is open the new value is
                // silently ignored, which keeps both ends agreeing on frame layout for a session.
                if (_port.IsOpen)
                {
                    return; // Not possible to change if port is open
                }

                _checksumLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _checksumEnabled = value;
                }
                finally
                {
                    _checksumLock.ReleaseWriterLock();
                }
            }
        }

        public Int64 LostMessageCount
        {
            // Interlocked.Read gives an untorn 64-bit read even on 32-bit platforms.
            get { return Interlocked.Read(ref _lostMessageCount); }
        }

        public void ClearLostMessageCount()
        {
            // Resets the count to 0 atomically.
            Interlocked.Exchange(ref _lostMessageCount, 0);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Errors accumulate instead of replacing each other. For example, RxChecksum followed by
        /// TxTimeout leaves both flags set until ClearLastError.
        /// </summary>
        private void SetLastError(ComPortError error)
        {
            lock (_errorLock)
            {
                _lastError |= error;
            }
        }

        #endregion

        #region Port event handlers

        /// <summary>
        /// Maps each SerialError type to its ComPortError flag. Any other type falls through the
        /// switch and records nothing.
        /// </summary>
        private void OnSerialErrorReceived(Object sender, SerialErrorReceivedEventArgs e)
        {
            switch (e.EventType)
            {
                case (SerialError.Frame):
                    SetLastError(ComPortError.RxFraming);
                    break;
                case (SerialError.Overrun):
                    SetLastError(ComPortError.RxOverrun);
                    break;
                case (SerialError.RXOver):
                    SetLastError(ComPortError.RxOverflow);
                    break;
                case (SerialError.RXParity):
                    SetLastError(ComPortError.RxParity);
                    break;
                case (SerialError.TXFull):
                    SetLastError(ComPortError.TxFull);
                    break;
            }
        }

        /// <summary>
        /// Parses every byte currently buffered by the provider through the STX/ETX state machine.
        /// Each accepted message is queued; framing or checksum failures are counted as lost. Any
        /// exception resets the state to WaitSTX.
        /// </summary>
        private void OnSerialDataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            Byte[] data;

            try
            {
                // Read data into local buffer
                lock (_portLock)
                {
                    // Takes as many bytes as the provider reports buffered at this moment. Later
                    // bytes arrive with a later event.
                    Int32 bytes = _port.BytesToRead;
                    data = new Byte[bytes];
                    _port.Read(data, 0, bytes);
                }

                // Check received data against protocol
                for (Int32 index = 0; index < data.Length; index++)
                {
                    // Check Rx overflow
                    if (_rxBuffer.Index >= _rxBuffer.Data.Length)
                    {
                        // Rx memory buffer overflow, protect memory!
                        SetLastError(ComPortError.RxBufferOverFlow);
                        // Example: 255 bytes were stored without an ETX. On the next byte the
                        // partial frame is dropped and counted, and that byte is then handled in
                        // WaitSTX, so only an STX starts a new frame.
                        Interlocked.Increment(ref _lostMessageCount);
                        _rxState = RxState.WaitSTX;
                        _rxBuffer.Index = 0;
                    }

                    // Byte received
                    Byte rxByte = data[index];

                    // Check data against protocol (START -> MSG -> CHECKSUM -> END)
                    switch (_rxState)
                    {
                        // Wait for STX
                        case RxState.WaitSTX:
                            // Bytes before the first STX, or between frames, are skipped without
                            // any error.
                            if (rxByte != ComPortConstants.StxByte)
                            {
                                continue; // Wait for STX
                            }
                            // Index restarts at 0 so the STX is always at Data[0].
                            _rxBuffer.Index = 0x00; // Reset Data pointer
                            _rxBuffer.Data[_rxBuffer.Index++] = rxByte;
                            _rxState = RxState.WaitETX; // Next state, wait for ETX
                            break;

                        // Wait for ETX
                        case RxState.WaitETX:
                            // The ETX is stored too, so Index counts the whole frame from STX to
                            // ETX.
                            _rxBuffer.Data[_rxBuffer.Index++] = rxByte;
                            if (rxByte == ComPortConstants.EtxByte)
                            {

                                // End reached
                                if (_rxBuffer.Index > 2) // ETX is third byte from the start
                                {
                                    // Index above 2 means at least one byte lies between STX and
                                    // ETX. For example "$A;" gives 3, while "$;" gives 2 and is
                                    // rejected as RxMsgFrame.
                                    Boolean messageOk = true;

                                    // Validate message length and checksum
                                    Byte chksumLength = (Byte)(ChecksumEnabled ? ComPortConstants.ChksumOverHead : 0x00);
                                    // Message length is the frame length minus STX, ETX and
                                    // checksum. Example: "$ABCC6;" has Index 7, and 7-1-1-2 = 3
                                    // gives "ABC". If a frame is shorter than the checksum
                                    // overhead the length is negative; the array creation then
                                    // throws and lands in the RxFailed handler.
                                    Byte[] msg = new Byte[(_rxBuffer.Index - ComPortConstants.HeadOverhead - ComPortConstants.TailOverhead - chksumLength)];
                                    // Copying from offset 1 skips the STX.
                                    Array.Copy(_rxBuffer.Data, 1, msg, 0, msg.Length);
                                    // Recomputes the checksum from the received body to compare
                                    // with the two characters that followed it.
                                    Byte[] chksum = CalculateChecksum(ref msg); // $<MSG><CC>;

                                    // Position of the first received checksum character. With
                                    // checksum off the computed array is empty, the loop never
                                    // runs, and every frame is accepted.
                                    Int32 idx = (ComPortConstants.HeadOverhead + msg.Length);
                                    for (Int32 j = 0; j < chksum.Length; j++)
                                    {
                                        // The comparison is byte by byte. The sender must use
                                        // uppercase hex, since "c6" does not match "C6".
                                        if (chksum[j] != _rxBuffer.Data[idx + j])
                                        {
                                            SetLastError(ComPortError.RxChecksum);
                                            messageOk = false;
                                            break;
                                        }
                                    }

                                    if (messageOk)
                                    {
                                        // Only the message body is queued, as ASCII text.
                                        _rxQueue.Enqueue(Encoding.ASCII.GetString(msg));
                                    }
                                    else
                                    {
                                        Interlocked.Increment(ref _lostMessageCount);
                                    }
                                }
                                else
                                {
                                    // Invalid message length ($;)
                                    SetLastError(ComPortError.RxMsgFrame);
                                    Interlocked.Increment(ref _lostMessageCount);
                                }
                                // After any ETX, accepted or not, the parser waits for a new STX.
                                _rxState = RxState.WaitSTX; // Next state, wait for STX
                            }
                            else if (rxByte == ComPortConstants.StxByte)
                            {
                                // An STX before ETX discards the partial frame and counts it lost.
                                // That STX becomes the first byte of a new frame.
                                Interlocked.Increment(ref _lostMessageCount);
                                // STX before ETX, restart Rx
                                SetLastError(ComPortError.RxMsgFramePrevMsg);
                                _rxBuffer.Index = 0x00; // Reset Data pointer
                                _rxBuffer.Data[_rxBuffer.Index++] = rxByte;
                                _rxState = RxState.WaitETX;
                            }
                            break;
                    }
                }
            }
            catch (TimeoutException exc)
            {
                // A timeout or any other failure abandons the current frame. Index is reset by the
                // next STX.
                SetLastError(ComPortError.RxTimeout);
                _rxState = RxState.WaitSTX;
                Log.Warn("TimeoutException while reading data", exc);
            }
            catch (Exception exc)
            {
                SetLastError(ComPortError.RxFailed);
                _rxState = RxState.WaitSTX;
                Log.Warn("Exception while reading data", exc);
            }
        }

        /// <summary>
        /// Counts PinChanged events per type and logs a warning only at counts 1, 10, 100 and so
        /// on, keeping a noisy pin from flooding the log. The two dictionaries are used without a
        /// lock.
        /// </summary>
        void OnSerialPinChanged(Object sender, SerialPinChangedEventArgs e)
        {
            Int32 counter = 0, logCounter = 0;

            if (pinChangedEventCounter.ContainsKey(e.EventType))
            {
                counter = pinChangedEventCounter[e.EventType];
            }

            if (pinChangedEventLogCounter.ContainsKey(e.EventType))
            {
                logCounter = pinChangedEventLogCounter[e.EventType];
            }

            counter++;

            if (pinChangedEventCounter.ContainsKey(e.EventType))
            {
                pinChangedEventCounter[e.EventType] = counter;
            }
            else
            {
                pinChangedEventCounter.Add(e.EventType, counter);
            }

            // Example trace: logCounter 0 gives a threshold of 1, so event 1 logs and sets
            // logCounter to 1. Events 2 to 9 stay below 10 and are not logged; event 10 logs, and
            // the next log comes at event 100.
            if (counter >= Math.Pow(10, logCounter))
            {
                Log.WarnFormat("PinChanged, type: {0}, count: {1}", e.EventType, counter);

                if (pinChangedEventLogCounter.ContainsKey(e.EventType))
                {
                    pinChangedEventLogCounter[e.EventType] = ++logCounter;
                }
                else
                {
                    pinChangedEventLogCounter.Add(e.EventType, ++logCounter);
                }
            }
        }

        #endregion

        /// <summary>
        /// Sum of bytes modulo 256, written as uppercase hex text. Example: "ABC" sums to 198 =
        /// 0xC6, giving "C6". Values below 0x10 get a leading zero, so 0x0A gives "0A". With
        /// checksum disabled this returns an empty array.
        /// </summary>
        private Byte[] CalculateChecksum(ref Byte[] data)
        {
            // An empty array is returned when checksum is disabled, so Write adds no checksum
            // bytes and the parser subtracts none.
            Byte[] chksum = new Byte[0];

            if (ChecksumEnabled)
            {
                chksum = new Byte[2];

                Int32 value = 0x00;
                for (Int32 i = 0; i < data.Length; i++)
                {
                    value = value + data[i];
                }

                // Reducing modulo 256 before formatting with X2 always yields exactly two hex
                // digits, so the copy fills both bytes.
                Byte[] tmp = Encoding.ASCII.GetBytes(((Byte)(value % 256)).ToString("X2"));
                Array.Copy(tmp, 0, chksum, 0, Math.Min(chksum.Length, tmp.Length));
            }
            return chksum;
        }
    }
}
