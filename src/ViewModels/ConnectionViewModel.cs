/*
 * Lists the serial port names found on the machine for binding. RefreshPortList builds a fresh
 * snapshot from SerialPort.GetPortNames and replaces the whole collection, so bound views see one
 * PortsList change rather than individual adds.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;

namespace SoldaNex.ViewModels
{
    class ConnectionViewModel : ViewModelBase
    {
        #region Members
        private ObservableCollection<string> portsList;
        #endregion

        public ConnectionViewModel()
        {
            PortsList = [];
        }

        ~ConnectionViewModel()
        {
            portsList = null;
        }
        public ObservableCollection<string> PortsList
        {
            get
            {
                return portsList;
            }
            set
            {
                portsList = value;
                OnPropertyChanged(nameof(PortsList));
            }
        }
        /// <summary>
        /// Call again to pick up ports added or removed since the last refresh.
        /// </summary>
        public void RefreshPortList()
        {
            ObservableCollection<string> ports = [];

            string[] portNames = SerialPort.GetPortNames();

            foreach (string name in portNames)
            {
                ports.Add(name);
            }

            PortsList = ports;
        }
    }
}
