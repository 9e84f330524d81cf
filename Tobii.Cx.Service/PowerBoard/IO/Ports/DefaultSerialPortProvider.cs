/*
 * Adapts System.IO.Ports.SerialPort to ISerialPortProvider. Every member forwards to the single
 * SerialPort created in the constructor. Events are forwarded through custom add and remove
 * accessors, so handlers subscribe directly to the SerialPort and run on whatever thread
 * SerialPort raises them. Dispose and the finalizer both close the port if it is open and then
 * dispose it.
 */
using System;
using System.IO.Ports;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    public sealed class DefaultSerialPortProvider : ISerialPortProvider
    {
        private readonly SerialPort _port;

        public DefaultSerialPortProvider()
        {
            // Created with SerialPort's own defaults. ComPort.Open overwrites name, baud rate,
            // parity, data bits and stop bits before opening.
            _port = new SerialPort();
        }

        #region IPortProvider Members

        public void Open()
        {
            // SerialPort.Open throws when the port cannot be opened, and ComPort.Open does not
            // catch that.
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }


        public Boolean IsOpen
        {
            get { return _port.IsOpen; }
        }


        public void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            // Throws TimeoutException once SerialPort's WriteTimeout elapses; ComPort.Write
            // records it as TxTimeout.
            _port.Write(buffer, offset, count);
        }

        public Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            // Returns the number of bytes actually read, which can be fewer than requested.
            return _port.Read(buffer, offset, count);
        }

        public Int32 BytesToRead
        {
            // Bytes received by the driver but not yet read; ComPort sizes its read buffer from
            // this.
            get { return _port.BytesToRead; }
        }

        #endregion

        #region IPortConfig Members

        public String PortName
        {
            get
            {
                return _port.PortName;
            }
            set
            {
                // SerialPort rejects a name change on an open port. ComPort only sets it while the
                // port is closed.
                _port.PortName = value;
            }
        }

        public Int32 BaudRate
        {
            get
            {
                return _port.BaudRate;
            }
            set
            {
                _port.BaudRate = value;
            }
        }

        public Parity Parity
        {
            get
            {
                return _port.Parity;
            }
            set
            {
                _port.Parity = value;
            }
        }

        public Int32 DataBits
        {
            get
            {
                return _port.DataBits;
            }
            set
            {
                _port.DataBits = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return _port.StopBits;
            }
            set
            {
                _port.StopBits = value;
            }
        }

        /// <summary>
        /// ComPort never sets this, so SerialPort's own default applies.
        /// </summary>
        public Int32 ReadTimeout
        {
            get
            {
                return _port.ReadTimeout;
            }
            set
            {
                _port.ReadTimeout = value;
            }
        }

        #endregion

        #region IPortProvider Members

        public event SerialDataReceivedEventHandler DataReceived
        {
            // Subscribing here attaches the handler directly to the SerialPort's event.
            add { _port.DataReceived += value; }
            remove { _port.DataReceived -= value; }
        }

        public event SerialErrorReceivedEventHandler ErrorReceived
        {
            add { _port.ErrorReceived += value; }
            remove { _port.ErrorReceived -= value; }
        }

        public event SerialPinChangedEventHandler PinChanged
        {
            add { _port.PinChanged += value; }
            remove { _port.PinChanged -= value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        ~DefaultSerialPortProvider()
        {
            CleanUp();
        }

        /// <summary>
        /// Closes before disposing, matching the order ComPort uses.
        /// </summary>
        private void CleanUp()
        {
            if (_port != null)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }
                _port.Dispose();
            }
        }

        #endregion
    }
}
