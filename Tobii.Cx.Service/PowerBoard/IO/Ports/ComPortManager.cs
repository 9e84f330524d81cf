/*
 * Keeps a process-wide registry of IComPort instances keyed by port name, so each name the system
 * lists is handed out at most once. CreatePort checks the name, builds a ComPort over the given
 * provider, copies the settings in and registers it. ReleasePort closes and disposes a port and
 * removes its registration. Registry access is serialised by locking on the type object, and
 * because Monitor locks are re-entrant, CreatePort can call IsPortAvailable while holding the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    /// <summary>
    /// Serial port handler and creator.
    /// </summary>
    public static class ComPortManager
    {
        /// <summary>
        /// Collection of serial port objects.
        /// </summary>
        private static readonly Dictionary<string, IComPort> _portCollection;

        /// <summary>
        /// Static class constructor.
        /// </summary>
        static ComPortManager()
        {
            // Maps each port name to the instance created for it.
            _portCollection = new Dictionary<string, IComPort>();
        }

        /// <summary>
        /// Get names of available serial ports.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetAvailablePortNames()
        {
            // Returns the serial port names the system reports at this moment.
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Create new instance of serial port object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IComPort CreatePort(ISerialPortProvider provider)
        {
            // The name comes from the "SerialPortName" app setting, or "COM1" if it is absent. The
            // 9600 8N1 settings match ComPort's own defaults.
            return CreatePort(provider, ConfigurationManager.AppSettings["SerialPortName"] ?? "COM1", 9600, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// Create new instance of serial port object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IComPort CreatePort(ISerialPortProvider provider, string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            lock (typeof(ComPortManager))
            {
                // A name that exists and is not yet registered gets a new port. Add cannot hit a
                // duplicate key because this check runs under the same lock.
                if (IsPortAvailable(portName))
                {
                    IComPort port = new ComPort(provider);
                    port.PortName = portName;
                    port.BaudRate = baudRate;
                    port.Parity = parity;
                    port.DataBits = dataBits;
                    port.StopBits = stopBits;
                    _portCollection.Add(portName, port);
                    return port;
                }
                else if (IsPortExisting(portName))
                {
                    throw new ComPortNotAvailableException(string.Format("Port \"{0}\" already in use", portName));
                }
                else
                {
                    // The name is not among the system's port names at all.
                    throw new ComPortNotAvailableException(string.Format("Port \"{0}\" does not exist", portName));
                }
            }
        }

        /// <summary>
        /// Release instance of serialport object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleasePort(IComPort port)
        {
            lock (typeof(ComPortManager))
            {
                // A null port is ignored.
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        port.Close();
                    }
                    port.Dispose();

                    // Lookup uses the port's current PortName. A port renamed through its PortName
                    // property after creation leaves its original key in the registry.
                    if (_portCollection.ContainsKey(port.PortName))
                    {
                        _portCollection.Remove(port.PortName);
                    }
                }
            }
        }

        /// <summary>
        /// Check if serial port is avialable.
        /// </summary>
        /// <param name="portName">Requested port name.</param>
        /// <returns>True/False if port is available.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPortAvailable(string portName)
        {
            lock (typeof(ComPortManager))
            {
                // Available means the name is listed by the system and not registered here.
                return (IsPortExisting(portName) && !_portCollection.ContainsKey(portName));
            }
        }

        /// <summary>
        /// Takes no lock because it only asks the system for names and never touches the registry.
        /// </summary>
        public static bool IsPortExisting(string portName)
        {
            string[] portList = GetAvailablePortNames();
            // Array.Find returns the first equal name or null. The comparison is ordinal and
            // case-sensitive, so "com1" does not match "COM1".
            return (Array.Find(portList, delegate(string name)
            {
                return (name == portName);
            }) == portName);
        }
    }
}
