/*
 * Turns Write calls into PortCommand objects and runs them strictly one at a time over an
 * IComPort. A command thread takes each command, discards stale received messages and writes the
 * command. It then polls for a reply for up to ResponseTimeoutSeconds and attaches the reply or
 * error flags. Finished commands go to a second queue, whose thread raises CommandCompleted. The
 * event is posted to the SynchronizationContext captured in the constructor, or raised on that
 * thread if there was none. Because of the separate queue, event handlers never delay the serial
 * exchange of the next command.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Tobii.Cx.Common;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    /// <summary>
    /// Power Board implementation of the IPowerBoardPort interface.
    /// </summary>
    internal class PowerBoardPort : IPowerBoardPort
    {
        #region Members

        // Generic port
        private readonly IComPort _port;

        // Command handling
        private readonly BlockingQueue _commandQueue;

        /// <summary>
        /// Captured from the creating thread. If it is null, CommandCompleted is raised directly on
        /// the completion thread.
        /// </summary>
        private readonly SynchronizationContext _context;
        /// <summary>
        /// Guards _responseTmoSec, which callers set and the command thread reads before every
        /// wait.
        /// </summary>
        private readonly ReaderWriterLock _timeoutLock;
        /// <summary>
        /// Default of 3 seconds, which the 10 ms polling turns into 300 polls.
        /// </summary>
        private Int32 _responseTmoSec = 3;

        // Command thread
        private readonly Thread _commandThread;
        /// <summary>
        /// Used only as a 10 ms wait between polls for a response; it is closed in CleanUp.
        /// </summary>
        private readonly AutoResetEvent _timeoutEvent;

        // Completion thread and queue
        private readonly Thread _completionThread;
        /// <summary>
        /// Commands that have a response or error flags, waiting for event delivery.
        /// </summary>
        private readonly BlockingQueue _completionQueue;

        // Event used to deliver responses to client (to "_context" thread)
        public event EventHandler<PortCommandEventArgs> CommandCompleted;

        #endregion

        #region Properties

        /// <summary>
        /// Read once per command just before waiting, so a change applies from the next command on.
        /// </summary>
        public Int32 ResponseTimeoutSeconds
        {
            get
            {
                _timeoutLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _responseTmoSec;
                }
                finally
                {
                    _timeoutLock.ReleaseReaderLock();
                }
            }
            set
            {
                _timeoutLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _responseTmoSec = value;
                }
                finally
                {
                    _timeoutLock.ReleaseWriterLock();
                }
            }
        }

        #endregion

        #region Init and Dispose

        public PowerBoardPort(IComPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }
            _port = port;

            // Capture must happen here, on the creating thread, because the worker threads have
            // their own current context.
            _context = SynchronizationContext.Current;

            // Command handling
            _commandQueue = new BlockingQueue();

            _completionQueue = new BlockingQueue();

            _timeoutLock = new ReaderWriterLock();
            _timeoutEvent = new AutoResetEvent(false);

            // Command thread (writes to port, reads response and pushes to completion thread)
            _commandThread = new Thread(CommandResponseThread)
            {
                Name = "PortCommandResponseThread",
                IsBackground = true
            };
            // Both threads start at construction, so commands queued before Open are still sent.
            // With ComPort, a write on a closed port records PortClosed and the command completes
            // with ErrorInTx. As background threads they do not keep the process alive.
            _commandThread.Start();

            // Completion thread (raises events for clients)
            _completionThread = new Thread(CompletionThread)
            {
                Name = "PortCompletionThread",
                IsBackground = true
            };
            _completionThread.Start();
        }

        //
        // IPowerBoardPort#IDisposable implementation
        //
        public void Dispose()
        {
            CleanUp(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The threads check this after each Dequeue returns and leave their loops when it is set.
        /// </summary>
        public bool IsDisposed { get; set; }

        ~PowerBoardPort()
        {
            // The finalizer passes false, so only the flag is set and managed members are left
            // alone.
            CleanUp(false);
        }

        private void CleanUp(Boolean disposing)
        {
            if (!this.IsDisposed)
            {
                // Set before the queues are disposed, so a thread returning from Dequeue sees it
                // and breaks out. That lets the Join calls below finish.
                this.IsDisposed = true;
                if (disposing)
                {
                    if (_commandQueue != null)
                    {
                        _commandQueue.Dispose();
                    }

                    if (_commandThread != null)
                    {
                        // Each thread is joined right after its queue is disposed. The command
                        // thread finishes before the completion queue goes away.
                        _commandThread.Join();
                    }

                    if (_completionQueue != null)
                    {
                        _completionQueue.Dispose();
                    }

                    if (_completionThread != null)
                    {
                        _completionThread.Join();
                    }

                    if (_timeoutEvent != null)
                    {
                        _timeoutEvent.Close();
                    }

                    if (_port != null)
                    {
                        // The port is disposed, and ReleasePort then closes it if open, disposes
                        // it again and unregisters it. ComPort's _disposed flag makes the second
                        // dispose do nothing.
                        _port.Dispose();
                        ComPortManager.ReleasePort(_port);
                    }
                }
            }
        }

        #endregion

        //
        // IPortProtocol implementation
        //

        #region IPowerBoardPort implementation

        public void Open()
        {
            // With ComPort, this applies the stored port settings if the port is closed.
            _port.Open();
        }

        public Boolean IsOpen
        {
            get { return _port.IsOpen; }
        }

        public void Close()
        {
            _port.Close();
        }

        public void Write(String cmd, params Int32[] args)
        {
            // Validation runs before queuing so a bad id throws on the caller's thread. The result
            // of the command arrives only later, through CommandCompleted.
            if (String.IsNullOrEmpty(cmd) || cmd.Length != PortCommand.HeaderLength)
            {
                throw new ArgumentException("Argument null or wrong length", "cmd");
            }

            // Example: Write("ABC", 1, 2) queues "ABC,1,2". With checksum on, the bytes sum to
            // 385, and 385 mod 256 = 0x81, so the frame is "$ABC,1,281;".
            PortCommand command = new PortCommand(cmd, args);
            _commandQueue.Enqueue(command);
        }

        public void WriteSerialNumber(String cmd, String serial)
        {
            if (String.IsNullOrEmpty(cmd) || cmd.Length != PortCommand.HeaderLength)
            {
                throw new ArgumentException("Argument null or wrong length", "cmd");
            }

            // Queues the id, a comma and the serial text, for example "ABC,SN".
            PortCommand command = new PortCommand(cmd, serial);
            _commandQueue.Enqueue(command);
        }

        public void WriteFirmwareUpgrade(string cmd, Int32 lineNumber, String content)
        {
            if (String.IsNullOrEmpty(cmd) || cmd.Length != PortCommand.HeaderLength)
            {
                throw new ArgumentException("Argument null or wrong length", "cmd");
            }

            // Queues the id, line number and content separated by commas, for example
            // "ABC,12,data".
            PortCommand command = new PortCommand(cmd, lineNumber, content);
            _commandQueue.Enqueue(command);
        }

        public Int64 LostMessageCount
        {
            get { return _port.LostMessageCount; }
        }

        public void ClearLostMessageCount()
        {
            _port.ClearLostMessageCount();
        }

        public void ClearRxQueue()
        {
            _port.ClearRxQueue();
        }
     

        //
        // IPortConfig implementation
        //
        public String PortName
        {
            // With ComPort, a new name takes effect at the next Open. The ComPortManager registry
            // keeps the name the port was created with.
            get { return _port.PortName; }
            set { _port.PortName = value; }
        }

        public Int32 BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return _port.Parity; }
            set { _port.Parity = value; }
        }

        public Int32 DataBits
        {
            get { return _port.DataBits; }
            set { _port.DataBits = value; }
        }

        public StopBits StopBits
        {
            get { return _port.StopBits; }
            set { _port.StopBits = value; }
        }

        /// <summary>
        /// With ComPort, setting this while the port is open has no effect.
        /// </summary>
        public Boolean IsChecksumEnabled
        {
            get
            {
                return _port.ChecksumEnabled;
            }
            set
            {
                _port.ChecksumEnabled = value;
            }
        }
        
        #endregion

        #region Threads

        /// <summary>
        /// Thread reponsible for sending commands and receiving responses.
        /// It will block until a command is available for sending. And after sending the command
        /// it will block until a response is received from the port.
        /// </summary>
        private void CommandResponseThread()
        {
            PortCommand command;
            ComPortError errors = ComPortError.None;

            while (true)
            {
                try
                {
                    // Possible to block here
                    command = (PortCommand)_commandQueue.Dequeue();
                    // The flag is checked right after every Dequeue because disposal can happen
                    // while the thread waits there.
                    if (IsDisposed) // If disposing, flag could have been set during block in Dequeue
                    {
                        Log.Debug("Disposing PowerboardPortThread");
                        break; // Break out and join the thread (CleanUp)
                    }

                    // Empty RX buffer before sending new command
                    while (_port.DataAvailable)
                    {
                        // Messages that arrive while no command is waiting, such as a reply that
                        // came after its command timed out, are read and dropped. This keeps them
                        // from being taken as this command's reply.
                        PortCommand unexpected = new PortCommand();
                        unexpected.Response = _port.Read();
                        Log.Warn("Unknown response in CommandResponseThread");
                    }

                    // Send for every command
                    errors = ComPortError.None;
                    // Clearing first means the check below sees only errors caused by this write.
                    _port.ClearLastError();
                    _port.Write(command.Command);

                    // Any write error ends the exchange for this command without waiting for a
                    // reply.
                    errors |= _port.GetLastError();
                    if (errors != ComPortError.None)
                    {
                        command.Errors |= PortCommandError.ErrorInTx;
                    }
                    else
                    {
                        // Wait for a response, starts with this timeout (max 3 sec)
                        Int32 remainingTime = (ResponseTimeoutSeconds * 1000) / 10; // 300 x 10 ms
                        // Example: a 3 s timeout gives 300 polls of 10 ms. A value of 0 or less
                        // still waits one 10 ms poll before breaking.
                        while (_port.DataAvailable == false)
                        {
                            _timeoutEvent.WaitOne(10, false); // Block for 10 ms
                            if (--remainingTime <= 0)
                            {
                                break; // Total timeout
                            }
                        }
                    }

                    // Adds errors the receive side recorded during the wait, such as checksum or
                    // parity errors, to the write errors.
                    command.DetailedErrors |= _port.GetLastError() | errors;
                    _port.ClearLastError(); // remove RxTimeout, having this error means a command is lost

                    // Check for RxTimeout
                    if (_port.DataAvailable)
                    {
                        // Only the oldest message is taken as the reply. Any extra messages are
                        // dropped by the drain before the next command.
                        command.Response = _port.Read();
                    }
                    else
                    {
                        // Command has not received a response
                        command.Errors |= PortCommandError.NoResponse;
                        // No message within the timeout gives both NoResponse and RxTimeout.
                        command.DetailedErrors |= ComPortError.RxTimeout;
                    }
                    // The command is always queued for completion here, whether it succeeded or
                    // not.
                    _completionQueue.Enqueue(command);
                }
                catch (Exception exc)
                {
                    // The exception is logged and the loop continues with the next command. A
                    // command that threw before being queued for completion raises no event.
                    Log.Error("Error in CommandResponseThread", exc);
                }
            }
        }

        /// <summary>
        /// Completion thread, handles completion events and completion queue.
        /// </summary>
        private void CompletionThread()
        {
            while (true)
            {
                try
                {
                    // Possible to block here
                    PortCommand command = (PortCommand)_completionQueue.Dequeue();
                    if (IsDisposed) // If disposing, flag could have been set during block in Dequeue
                    {
                        Log.Debug("Disposing CompleteionThread");
                        break; // Break out and join the thread (CleanUp)
                    }

                    // Every finished command raises exactly one event unless disposal has begun.
                    OnResponseReceived(new PortCommandEventArgs(command));
                }
                catch (Exception exc)
                {
                    Log.Error("Error in Completion Thread", exc);
                }
            }
        }

        private void OnResponseReceived(PortCommandEventArgs e)
        {
            try
            {
                // Post returns without waiting for the handlers, so the completion thread moves on
                // to the next command at once.
                if (_context != null)
                {
                    _context.Post(delegate
                    {
                        EventHelper.Fire(CommandCompleted, this, e);
                    }, null);
                }
                else
                {
                    EventHelper.Fire(CommandCompleted, this, e);
                }
            }
            catch (Exception exc)
            {
                // Failures while raising the event are logged and never stop the completion
                // thread.
                Log.Error("OnResponseReceived failed", exc);
            }
        }

        #endregion
    }
}
