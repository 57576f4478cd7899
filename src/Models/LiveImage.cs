using System;
using System.Buffers.Binary;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MVVMHelperCore;
using SoldaNex.Properties;

namespace SoldaNex.Models
{
    /// <summary>
    /// The instrument's screen shown live over a connection. A background worker reads the
    /// instrument's frames and reports them, as WorkerMessageType messages, to the thread that
    /// started listening (the UI thread); mouse presses go back as touch commands. The protocol
    /// is described in the README under "Live screen protocol".
    /// </summary>
    public class LiveImage : ModelBase
    {
        private const string StartCommand = "LIVE\r";
        private const string StopCommand = "STOP\r";

        private readonly IConnection connection;
        private readonly bool logging;
        private readonly BackgroundWorker worker;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveImage"/> class. The connection is
        /// opened by the worker when listening starts, so that a failure can close the tab.
        /// </summary>
        /// <param name="connection">The link to the instrument.</param>
        /// <param name="logging">Whether the messages received are written to the trace output.</param>
        public LiveImage(IConnection connection, bool logging)
        {
            this.connection = connection;
            this.logging = logging;

            worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
        }

        /// <summary>
        /// Raised when the tab showing this image should close (the port failed, the instrument
        /// is not supported or the connection ended).
        /// </summary>
        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #region Properties

        private WriteableBitmap image;

        /// <summary>
        /// Gets or sets the instrument's screen; created when the instrument sends its size.
        /// </summary>
        public WriteableBitmap Image
        {
            get => image;
            set
            {
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        private string serialNumber;

        /// <summary>
        /// Gets or sets the serial number the instrument identified itself with.
        /// </summary>
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        private string message;

        /// <summary>
        /// Gets or sets the state of the connection, for the user.
        /// </summary>
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private int connectionProgress;

        /// <summary>
        /// Gets or sets how much of the screen being received has arrived, in percent.
        /// </summary>
        public int ConnectionProgress
        {
            get => connectionProgress;
            set
            {
                connectionProgress = value;
                OnPropertyChanged(nameof(ConnectionProgress));
            }
        }

        private bool connectionProgressVisible;

        /// <summary>
        /// Gets or sets a value indicating whether the progress is shown: from the start of
        /// listening until the first screen has arrived.
        /// </summary>
        public bool ConnectionProgressVisible
        {
            get => connectionProgressVisible;
            set
            {
                connectionProgressVisible = value;
                OnPropertyChanged(nameof(ConnectionProgressVisible));
            }
        }

        #endregion Properties

        /// <summary>
        /// A live image is never saved as such.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool Changed()
        {
            return false;
        }

        /// <summary>
        /// Starts the worker that opens the connection and reads the instrument.
        /// </summary>
        public void StartListening()
        {
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops the worker; it tells the instrument to stop and closes the connection.
        /// </summary>
        public void StopListening()
        {
            worker.CancelAsync();
        }

        /// <summary>
        /// Sends a touch press at the instrument's pixel x, y.
        /// </summary>
        public void SendMouseDown(int x, int y)
        {
            SendTouch("TD", x, y);
        }

        /// <summary>
        /// Sends a touch release at the instrument's pixel x, y.
        /// </summary>
        public void SendMouseUp(int x, int y)
        {
            SendTouch("TU", x, y);
        }

        private void SendTouch(string command, int x, int y)
        {
            if (connection.IsOpen)
            {
                connection.Write($"{command} {x},{y}\r");
            }
        }

        #region Worker

        /// <summary>
        /// Runs on the worker thread: opens the connection, asks for the screen and reads frames
        /// until stopped, the connection closes or fails, or the instrument is refused.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!connection.Open())
            {
                worker.ReportProgress((int)WorkerMessageType.ComsError, Resources.LiveImageOpenError);
                return;
            }

            try
            {
                // Drop whatever an earlier session left in the port before asking for the screen.
                connection.ReadExisting();
                connection.Write(StartCommand);
                worker.ReportProgress((int)WorkerMessageType.ResetComs);

                if (ReadFrames())
                {
                    if (worker.CancellationPending)
                    {
                        connection.Write(StopCommand);
                    }
                    else
                    {
                        worker.ReportProgress((int)WorkerMessageType.Closed);
                    }
                }
            }
            catch (Exception ex)
            {
                worker.ReportProgress((int)WorkerMessageType.ComsError, ex.Message);
            }

            connection.ClosePort();
        }

        /// <summary>
        /// Reads frames: ByteCount reads the 4-byte length, ByteData reads that many bytes.
        /// </summary>
        /// <returns>False if the instrument was refused, true when stopped or closed.</returns>
        private bool ReadFrames()
        {
            LiveReadState state = LiveReadState.ByteCount;
            byte[] buffer = new byte[4];
            int position = 0;

            while (!worker.CancellationPending && connection.IsOpen)
            {
                int available = connection.BytesToRead;

                if (available == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }

                position += connection.Read(buffer, position, Math.Min(available, buffer.Length - position));

                if (position < buffer.Length)
                {
                    if (state == LiveReadState.ByteData && buffer[0] == (byte)WorkerMessageType.PixelData)
                    {
                        worker.ReportProgress((int)WorkerMessageType.Progress, position * 100 / buffer.Length);
                    }

                    continue;
                }

                position = 0;

                if (state == LiveReadState.ByteCount)
                {
                    buffer = new byte[BinaryPrimitives.ReadInt32LittleEndian(buffer)];
                    state = LiveReadState.ByteData;
                }
                else
                {
                    if (!HandleFrame(buffer))
                    {
                        return false;
                    }

                    buffer = new byte[4];
                    state = LiveReadState.ByteCount;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports a whole frame to the UI thread; its first byte is its type.
        /// </summary>
        /// <returns>False if the instrument is not a known product.</returns>
        private bool HandleFrame(byte[] frame)
        {
            switch ((WorkerMessageType)frame[0])
            {
                case WorkerMessageType.SerialNumber:
                    {
                        // "<product>,<serial number>"
                        string[] id = Encoding.ASCII.GetString(frame, 1, frame.Length - 1).Split(',');

                        if (!Enum.IsDefined(typeof(Product), id[0]) || id[0] == nameof(Product.Other))
                        {
                            worker.ReportProgress((int)WorkerMessageType.InvalidInstrument);
                            return false;
                        }

                        worker.ReportProgress((int)WorkerMessageType.SerialNumber, id[1]);
                        break;
                    }
                case WorkerMessageType.SetXY:
                case WorkerMessageType.PixelData:
                    {
                        worker.ReportProgress(frame[0], frame);
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Runs on the thread that started listening and acts on the worker's messages.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            WorkerMessageType type = (WorkerMessageType)e.ProgressPercentage;

            if (logging)
            {
                System.Diagnostics.Trace.WriteLine($"Live image: {type}");
            }

            switch (type)
            {
                case WorkerMessageType.ResetComs:
                    {
                        Message = connection.ConnectionInfo;
                        ConnectionProgress = 0;
                        ConnectionProgressVisible = true;
                        break;
                    }
                case WorkerMessageType.Progress:
                    {
                        ConnectionProgress = (int)e.UserState;
                        break;
                    }
                case WorkerMessageType.SerialNumber:
                    {
                        SerialNumber = (string)e.UserState;
                        break;
                    }
                case WorkerMessageType.SetXY:
                    {
                        SetSize((byte[])e.UserState);
                        break;
                    }
                case WorkerMessageType.PixelData:
                    {
                        SetPixels((byte[])e.UserState);
                        ConnectionProgressVisible = false;
                        break;
                    }
                case WorkerMessageType.InvalidInstrument:
                    {
                        RequestClose(true, Resources.LiveImageUnsupportedInstrument);
                        break;
                    }
                case WorkerMessageType.ComsError:
                    {
                        RequestClose(true, (string)e.UserState);
                        break;
                    }
                case WorkerMessageType.Closed:
                    {
                        RequestClose(false, "");
                        break;
                    }
            }
        }

        private void RequestClose(bool showMessage, string text)
        {
            Message = text;
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(showMessage, text));
        }

        /// <summary>
        /// SetXY frame: width and height, 16-bit little-endian each.
        /// </summary>
        private void SetSize(byte[] frame)
        {
            Image = new WriteableBitmap(BinaryPrimitives.ReadUInt16LittleEndian(frame.AsSpan(1)),
                BinaryPrimitives.ReadUInt16LittleEndian(frame.AsSpan(3)), 96, 96, PixelFormats.Bgr565, null);
        }

        /// <summary>
        /// PixelData frame: the whole screen, row by row from the top left, 16-bit 5-6-5 colour.
        /// </summary>
        private void SetPixels(byte[] frame)
        {
            Image.WritePixels(new Int32Rect(0, 0, Image.PixelWidth, Image.PixelHeight), frame, Image.PixelWidth * 2, 1);
        }

        #endregion Worker
    }
}
