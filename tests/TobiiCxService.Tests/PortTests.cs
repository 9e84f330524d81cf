/*
 * Drives ComPort through a test serial line whose incoming bytes the test supplies. It checks the
 * dollar-and-semicolon framing, checksums, error codes and lost-message counts, then how
 * BlockingQueue behaves after disposal and when a PortCommand counts as successful. Receive raises
 * DataReceived synchronously, so by the time it returns the port has parsed the bytes and queued
 * any complete frame for Read.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Tobii.Cx.Service.PowerBoard.IO.Ports;
using Xunit;

namespace TobiiCxService.Tests
{
    /// <summary>The framing of the serial line and the reading of the board's answers.</summary>
    public class PortTests
    {
        /// <summary>A serial line whose received bytes the test supplies.</summary>
        private sealed class Line : ISerialPortProvider
        {
            /// <summary>
            /// These are the bytes for the next Read; each Receive replaces them and Read empties
            /// them.
            /// </summary>
            private byte[] _toRead = new byte[0];
            public readonly StringBuilder Written = new StringBuilder();

            public void Receive(string text)
            {
                _toRead = Encoding.ASCII.GetBytes(text);
                // The event is raised with null args on the test thread; ComPort must already be
                // subscribed, since the later tests receive without calling Open.
                DataReceived(this, null);
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                // This copies count bytes from the start, so it relies on the port asking for no
                // more than BytesToRead.
                Array.Copy(_toRead, 0, buffer, offset, count);
                _toRead = new byte[0];
                return count;
            }

            public int BytesToRead { get { return _toRead.Length; } }
            public void Write(byte[] buffer, int offset, int count) { Written.Append(Encoding.ASCII.GetString(buffer, offset, count)); }
            public void Open() { IsOpen = true; }
            public void Close() { IsOpen = false; }
            public bool IsOpen { get; private set; }
            public void Dispose() { }
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public Parity Parity { get; set; }
            public int DataBits { get; set; }
            public StopBits StopBits { get; set; }
            public int ReadTimeout { get; set; }
            public event SerialDataReceivedEventHandler DataReceived;
            public event SerialErrorReceivedEventHandler ErrorReceived;
            public event SerialPinChangedEventHandler PinChanged;
        }

        [Fact]
        public void FramesAreWrittenAndReadBetweenDollarAndSemicolon()
        {
            var line = new Line();
            IComPort port = new ComPort(line);
            port.Open();
            port.Write("TMP,1");
            Assert.Equal("$TMP,1;", line.Written.ToString());

            // Bytes before the first dollar sign are discarded and are not counted as a lost
            // message.
            line.Receive("noise$TMP,41,36,+;");
            Assert.True(port.DataAvailable);
            Assert.Equal("TMP,41,36,+", port.Read());
            Assert.Equal(0, port.LostMessageCount);
            Assert.Equal(ComPortError.None, port.GetLastError());
        }

        [Fact]
        public void BrokenFramesAreDroppedAndCounted()
        {
            var line = new Line();
            IComPort port = new ComPort(line);

            // A dollar sign inside an unfinished frame drops that partial frame, counts it as lost
            // and starts a new frame.
            line.Receive("$VE$VER,1,+;");
            Assert.Equal("VER,1,+", port.Read());
            Assert.Equal(ComPortError.RxMsgFramePrevMsg, port.GetLastError());

            port.ClearLastError();
            // A 300-character frame overflows the receive buffer and is dropped, but the frame
            // after it is still read.
            line.Receive("$" + new string('1', 300) + ";$SER,+;");
            Assert.Equal("SER,+", port.Read());
            Assert.False(port.DataAvailable);
            Assert.Equal(ComPortError.RxBufferOverFlow, port.GetLastError());

            port.ClearLastError();
            // An empty frame is rejected with a frame error.
            line.Receive("$;");
            Assert.False(port.DataAvailable);
            Assert.Equal(ComPortError.RxMsgFrame, port.GetLastError());
            // ClearLastError resets only the error code; the lost count grew by one in each of the
            // three cases.
            Assert.Equal(3, port.LostMessageCount);
        }

        [Fact]
        public void ChecksumsAreCheckedWhenEnabled()
        {
            var line = new Line();
            IComPort port = new ComPort(line);
            // With checksums on, the last two characters of each frame are hex digits of the
            // character sum, and a frame whose digits do not match is dropped and counted as lost.
            port.ChecksumEnabled = true;

            // 'A' + 'B' + 'C' = 0xC6
            line.Receive("$ABC00;$ABCC6;");
            Assert.Equal("ABC", port.Read());
            Assert.False(port.DataAvailable);
            Assert.Equal(ComPortError.RxChecksum, port.GetLastError());
            Assert.Equal(1, port.LostMessageCount);

            // 'A' + 'B' + 'C' + 'I' = 0x10F: the checksum keeps its two digits.
            line.Receive("$ABCI0F;");
            Assert.True(port.DataAvailable);
            Assert.Equal("ABCI", port.Read());

            // Written frames get the same two-digit uppercase checksum appended.
            port.Open();
            port.Write("ABC");
            port.Write("ABCI");
            Assert.Equal("$ABCC6;$ABCI0F;", line.Written.ToString());
        }

        [Fact]
        public void ADisposedQueueAnswersNullToEveryLaterRead()
        {
            var queue = new BlockingQueue();
            queue.Enqueue("TMP,41,36,+");
            queue.Dispose();

            // Items queued before Dispose are still handed out, and after that every Dequeue
            // returns null at once.
            Assert.Equal("TMP,41,36,+", queue.Dequeue());
            Assert.Null(queue.Dequeue());
            object read = "unread";
            // The reader runs on a background thread, so a Dequeue that blocks cannot keep the
            // test process alive.
            var late = new Thread(() => read = queue.Dequeue()) { IsBackground = true };
            late.Start();
            Assert.True(late.Join(2000), "a read after the disposal blocks");
            Assert.Null(read);
        }

        [Theory]
        [InlineData("TMP,41,36,+", PortCommandError.None, true)]
        [InlineData("TMP,-", PortCommandError.None, false)]
        [InlineData("VER,1,+", PortCommandError.None, false)]
        [InlineData("TMP+", PortCommandError.None, false)]
        [InlineData("", PortCommandError.None, false)]
        [InlineData("TMP,41,36,+", PortCommandError.NoResponse, false)]
        public void ACommandSucceedsOnlyOnItsOwnPositiveAnswer(string response, PortCommandError errors, bool success)
        {
            // Success needs an answer to this command name that ends in the plus sign, with no
            // error flags; the cases cover a refusal, another command's answer, a missing comma,
            // an empty answer and a NoResponse error.
            var command = new PortCommand("TMP") { Response = response, Errors = errors };
            Assert.Equal(success, command.Success);
        }
    }
}
