using MVVMHelperCore;
using System.IO.Ports;

namespace SoldaNex.Models
{
    public class DummyConnection : ModelBase, IConnection
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyConnection"/> class.
        /// </summary>
        public DummyConnection()
        {
            // The port name is fixed, so ConnectionInfo always reads "Dummy connection on Dummy".
            portName = "Dummy";
            ConnectionInfo = $"Dummy connection on {portName}";
        }

        #endregion Constructors

        #region Backing Fields

        private string portName;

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
        /// Gets a value indicating whether the connection is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public bool IsOpen => true;

        /// <summary>
        /// Gets the bytes to read.
        /// </summary>
        /// <value>The bytes to read.</value>
        public int BytesToRead => 0;

        #endregion Properties

        #region IModel

        /// <summary>
        /// Indicates if the object has changed since the last save.
        /// </summary>
        /// <returns>True if it has changed, False otherwise.</returns>
        public override bool Changed()
        {
            // It never reports unsaved changes.
            return false;
        }

        #endregion IModel
        #region IConnection
        public bool Open()
        {
            return true;
        }

        public void ClosePort()
        {
        }

        public bool Write(string data)
        {
            return true;
        }

        /// <summary>
        /// The buffer is left untouched and 10 is always returned, whatever offset or count is
        /// passed.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return 10;

        }

        public string ReadExisting()
        {
            // Always returns the same fixed text.
            return "Dummy Data";
        }
        #endregion IConnection
    }
}
