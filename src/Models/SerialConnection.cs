using System;
using System.IO.Ports;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// The link to an instrument over a serial port, 115200 baud, 8 data bits, no parity, one
    /// stop bit.
    /// </summary>
    public class SerialConnection : ModelBase, IConnection
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialConnection"/> class. The port is
        /// not opened until <see cref="Open"/>.
        /// </summary>
        /// <param name="portName">Name of the port, e.g. COM3.</param>
        public SerialConnection(string portName)
        {
            port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            ConnectionInfo = $"Serial connection on {portName}";
        }

        #endregion Constructors

        #region Backing Fields

        private readonly SerialPort port;

        private string connectionInfo;

        #endregion Backing Fields

        #region Properties

        /// <summary>
        /// Gets or sets the connection information.
        /// </summary>
        /// <value>The connection information.</value>
        public string ConnectionInfo
        {
            get => connectionInfo;
            set
            {
                connectionInfo = value;
                OnPropertyChanged(nameof(ConnectionInfo));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the port is open.
        /// </summary>
        public bool IsOpen => port.IsOpen;

        /// <summary>
        /// Gets the number of received bytes waiting to be read.
        /// </summary>
        public int BytesToRead => port.BytesToRead;

        #endregion Properties

        #region IModel

        /// <summary>
        /// A connection has nothing to save.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool Changed()
        {
            return false;
        }

        #endregion IModel

        #region IConnection

        /// <summary>
        /// Opens the port.
        /// </summary>
        /// <returns>True if the port is open, false if it could not be opened (missing, in use
        /// or not allowed).</returns>
        public bool Open()
        {
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                return false;
            }

            return port.IsOpen;
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
        public void ClosePort()
        {
            port.Close();
        }

        /// <summary>
        /// Writes the text to the port.
        /// </summary>
        /// <returns>True once written.</returns>
        public bool Write(string data)
        {
            port.Write(data);
            return true;
        }

        /// <summary>
        /// Reads up to count received bytes into the buffer at offset.
        /// </summary>
        /// <returns>The number of bytes read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            return port.Read(buffer, offset, count);
        }

        /// <summary>
        /// Reads whatever has been received, as text.
        /// </summary>
        public string ReadExisting()
        {
            return port.ReadExisting();
        }

        #endregion IConnection
    }
}
