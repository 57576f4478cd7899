using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using SoldaNex.Models;
using SoldaNex.Properties;
using Xunit;

namespace SoldaNex.Tests
{
    public class LiveImageTests
    {
        /// <summary>
        /// An instrument link that hands out the given bytes one at a time (so frames arrive in
        /// pieces), then closes; or fails on the first read.
        /// </summary>
        private class FeedConnection : IConnection
        {
            private readonly Queue<byte> bytes;
            private readonly Exception readError;

            public FeedConnection(byte[] data, Exception readError = null)
            {
                bytes = new Queue<byte>(data);
                this.readError = readError;
            }

            public bool IsOpen => bytes.Count > 0 || readError != null;
            public int BytesToRead => IsOpen ? 1 : 0;
            public string ConnectionInfo => "Feed";
            public bool Open() => true;
            public bool Write(string data) => true;
            public string ReadExisting() => "";
            public void ClosePort() { }

            public int Read(byte[] buffer, int offset, int count)
            {
                if (readError != null)
                {
                    throw readError;
                }
                buffer[offset] = bytes.Dequeue();
                return 1;
            }
        }

        private static byte[] Frame(WorkerMessageType type, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            MemoryStream frame = new MemoryStream();
            frame.Write(BitConverter.GetBytes(data.Length + 1));
            frame.WriteByte((byte)type);
            frame.Write(data);
            return frame.ToArray();
        }

        /// <summary>
        /// Starts listening as LiveImageViewModel does and waits for the tab to be asked to close.
        /// </summary>
        private static CloseRequestedEventArgs Listen(LiveImage live)
        {
            CloseRequestedEventArgs closed = null;
            using ManualResetEventSlim done = new ManualResetEventSlim();
            live.CloseRequested += (sender, e) => { closed = e; done.Set(); };
            live.StartListening();
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            return closed;
        }

        [Fact]
        public void Reader_TakesTheSerialNumberFromFramesArrivingInPieces()
        {
            // A frame of a type the program does not use comes first and is skipped.
            MemoryStream stream = new MemoryStream();
            stream.Write(Frame((WorkerMessageType)0x7F, "skip"));
            stream.Write(Frame(WorkerMessageType.SerialNumber, "WELRATIX2703,SN1234"));
            LiveImage live = new LiveImage(new FeedConnection(stream.ToArray()), false);
            using ManualResetEventSlim serial = new ManualResetEventSlim();
            live.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(LiveImage.SerialNumber))
                {
                    serial.Set();
                }
            };

            CloseRequestedEventArgs closed = Listen(live);

            Assert.True(serial.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("SN1234", live.SerialNumber);
            Assert.False(closed.ShowMessage);
        }

        [Theory]
        [InlineData("WELRATIX9999,SN1")]
        [InlineData("Other,SN1")]
        public void UnknownInstrument_ClosesWithUnsupportedMessage(string id)
        {
            LiveImage live = new LiveImage(new FeedConnection(Frame(WorkerMessageType.SerialNumber, id)), false);

            CloseRequestedEventArgs closed = Listen(live);

            Assert.True(closed.ShowMessage);
            Assert.Equal(Resources.LiveImageUnsupportedInstrument, closed.Message);
            Assert.Null(live.SerialNumber);
        }

        [Fact]
        public void PortError_ClosesWithItsMessage()
        {
            LiveImage live = new LiveImage(new FeedConnection(new byte[0], new IOException("Line lost")), false);

            CloseRequestedEventArgs closed = Listen(live);

            Assert.True(closed.ShowMessage);
            Assert.Equal("Line lost", closed.Message);
        }

        [Fact]
        public void PortThatDoesNotOpen_ClosesWithOpenError()
        {
            string missingPort = Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid());
            LiveImage live = new LiveImage(new SerialConnection(missingPort), false);

            CloseRequestedEventArgs closed = Listen(live);

            Assert.True(closed.ShowMessage);
            Assert.Equal(Resources.LiveImageOpenError, closed.Message);
        }
    }
}
