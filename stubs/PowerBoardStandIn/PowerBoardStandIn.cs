// Stand-in for the power board, a device that cannot be had here. It plays the board on the serial
// line in-process (Mono's SerialPort cannot open a pseudo-terminal): the service selects it with
// the setting SerialPortProvider. It starts from PowerBoard.txt beside it, keeps the values of each
// command, answers each frame from that state, and writes each exchange to PowerBoardStandIn.log
// beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Tobii.Cx.Service.PowerBoard.IO.Ports;

namespace PowerBoardStandIn
{
    public sealed class PowerBoardStandIn : ISerialPortProvider
    {
        private static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(PowerBoardStandIn).Assembly.CodeBase).LocalPath);
        private static readonly object LogLock = new object();

        private readonly object _lock = new object();
        private readonly StringBuilder _received = new StringBuilder();
        private readonly List<byte> _toSend = new List<byte>();
        private Dictionary<string, string[]> _values;
        private Dictionary<string, string[]> _storedValues;
        private readonly Dictionary<int, int> _eeprom = new Dictionary<int, int>();
        private int _firmwareLines;

        public PowerBoardStandIn()
        {
            _values = File.ReadAllLines(Path.Combine(Folder, "PowerBoard.txt"))
                .Where(line => line.Length > 3 && !line.StartsWith("#"))
                .ToDictionary(line => line.Substring(0, 3), line => line.Split(',').Skip(1).ToArray());
            _storedValues = Copy(_values);
        }

        public event SerialDataReceivedEventHandler DataReceived;
        /// <summary>
        /// ErrorReceived and PinChanged are never raised in this stub, unlike SerialPort, which
        /// raises them on line errors and pin changes.
        /// </summary>
        public event SerialErrorReceivedEventHandler ErrorReceived;
        public event SerialPinChangedEventHandler PinChanged;

        public bool IsOpen { get; private set; }
        public string PortName { get; set; }
        /// <summary>
        /// BaudRate, Parity, DataBits, StopBits and ReadTimeout are only stored and start at zero
        /// values, where SerialPort starts at 9600 baud, 8 data bits, one stop bit and no read
        /// timeout.
        /// </summary>
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public int ReadTimeout { get; set; }

        /// <summary>The current values of a command, for tests that check what reached the board.</summary>
        public static string[] ValuesOf(string command)
        {
            var board = Current;
            lock (board._lock)
            {
                return board._values[command];
            }
        }

        /// <summary>
        /// Changes a command's values on the board itself, as a sensor reading or the board's own
        /// buttons would, for tests of how the service follows the board.
        /// </summary>
        public static void SetValues(string command, params string[] values)
        {
            var board = Current;
            lock (board._lock)
            {
                board._values[command] = values;
            }
        }

        /// <summary>The board last opened.</summary>
        public static PowerBoardStandIn Current { get; private set; }

        public void Open()
        {
            // Opens nothing and checks no PortName, unlike SerialPort.Open, which throws for a
            // port that does not exist or is already open.
            IsOpen = true;
            Current = this;
            WriteLog("open " + PortName);
        }

        public void Close()
        {
            IsOpen = false;
            WriteLog("close " + PortName);
        }

        public void Dispose()
        {
            Close();
        }

        public int BytesToRead
        {
            get
            {
                lock (_lock)
                {
                    return _toSend.Count;
                }
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                // Returns 0 at once when no answer is queued and works while closed, where
                // SerialPort.Read waits up to ReadTimeout and then throws TimeoutException, and
                // throws InvalidOperationException on a closed port.
                count = Math.Min(count, _toSend.Count);
                _toSend.CopyTo(0, buffer, offset, count);
                _toSend.RemoveRange(0, count);
                return count;
            }
        }

        /// <summary>Takes the bytes the service sends; each whole frame "$message;" is answered.</summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            var answers = new List<string>();
            lock (_lock)
            {
                _received.Append(Encoding.ASCII.GetString(buffer, offset, count));
                string text = _received.ToString();
                int end;
                while ((end = text.IndexOf(';')) >= 0)
                {
                    int start = text.LastIndexOf('$', end);
                    if (start >= 0)
                    {
                        string message = text.Substring(start + 1, end - start - 1);
                        string answer = Answer(message);
                        WriteLog("-> " + message + Environment.NewLine + "<- " + answer);
                        answers.Add(answer);
                    }
                    text = text.Substring(end + 1);
                }
                _received.Length = 0;
                _received.Append(text);
                foreach (string answer in answers)
                {
                    _toSend.AddRange(Encoding.ASCII.GetBytes("$" + answer + ";"));
                }
            }
            if (answers.Count > 0)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    var handler = DataReceived;
                    if (handler != null)
                    {
                        // The handler gets null arguments, where SerialPort passes a
                        // SerialDataReceivedEventArgs.
                        handler(this, null);
                    }
                });
            }
        }

        private string Answer(string message)
        {
            string[] fields = message.Split(',');
            string command = fields[0];
            string[] arguments = fields.Skip(1).ToArray();
            switch (command)
            {
                case "STO":
                    _storedValues = Copy(_values);
                    return Success(command);
                case "REC":
                    _values = Copy(_storedValues);
                    return Success(command);
                case "EER":
                    int address = int.Parse(arguments[0]);
                    int data;
                    _eeprom.TryGetValue(address, out data);
                    return Success(command, address.ToString(), data.ToString());
                case "EEW":
                    _eeprom[int.Parse(arguments[0])] = int.Parse(arguments[1]);
                    return Success(command, arguments);
                case "GSM":
                case "GSK":
                case "RES":
                    return Success(command);
                case "FWU":
                    _firmwareLines++;
                    return Success(command, _firmwareLines.ToString());
                case "RCP":
                    string[] meter = _values[command];
                    _values[command] = new[] { "0" };
                    return Success(command, meter);
            }

            if (!_values.ContainsKey(command))
            {
                return command + ",-";
            }
            if (arguments.Length > 0)
            {
                _values[command] = arguments;
            }
            return Success(command, _values[command]);
        }

        private static string Success(string command, params string[] values)
        {
            return string.Join(",", new[] { command }.Concat(values).Concat(new[] { "+" }));
        }

        private static Dictionary<string, string[]> Copy(Dictionary<string, string[]> values)
        {
            return values.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        private static void WriteLog(string text)
        {
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(Folder, "PowerBoardStandIn.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
            }
        }
    }
}
