/*
 * Backs a dialog for choosing a serial port: it lists the port names the system reports, keeps the
 * chosen one in COMPort, and ends through Ok, Cancel or RequestClose. Each of these runs its
 * matching callback when one is set and otherwise calls Close, which raises DialogClosing for
 * whatever host shows the dialog. Show puts the dialog into a host's collection of dialog view
 * models, and RefreshCommand reloads the port list in place.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmDialogs.ViewModels;

namespace SoldaNex.ViewModels
{
    public class SerialConnectionDialogViewModel : ViewModelBase, IUserDialogViewModel
    {
        /// <summary>
        /// Backing store for COMPorts; being observable, its Clear and Add calls during a refresh
        /// reach bound views without the collection being replaced.
        /// </summary>
        private readonly ObservableCollection<string> comPorts;

        #region Constructors

        public SerialConnectionDialogViewModel(Boolean isModal = true)
        {
            IsModal = isModal;

            comPorts = new ObservableCollection<string>();
            COMPorts = comPorts;

            RefreshPortsList();
            // With no ports present, COMPort stays null.
            if (COMPorts.Count > 0)
            {
                this.COMPort = COMPorts.ToArray()[0];
            }
        }

        ~SerialConnectionDialogViewModel()
        {
        }

        #endregion

        #region ICommands

        /// <summary>
        /// Every read of a command property returns a new RelayCommand, so command objects are not
        /// shared between reads.
        /// </summary>
        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(p =>
                { Ok(); });
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(p =>
                { Cancel(); });
            }
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(p =>
                { RefreshPortsList(); });
            }
        }

        #endregion

        #region Public / Internal Properties

        public ICollection<string> COMPorts { get;}
        private string _COMPort;
        private string _Message;
        private string _Caption;

        public Action<SerialConnectionDialogViewModel> OnOk { get; set; }
        public Action<SerialConnectionDialogViewModel> OnCancel { get; set; }
        public Action<SerialConnectionDialogViewModel> OnCloseRequest { get; set; }
        public string COMPort { get { return _COMPort; } set { _COMPort = value; OnPropertyChanged("COMPort"); } }
        public string Message { get { return _Message; } set { _Message = value; OnPropertyChanged("Message"); } }
        public string Caption { get { return _Caption; } set { _Caption = value; OnPropertyChanged("Caption"); } }

        #endregion

        #region Methods

        #region override - Functions

        /// <summary>
        /// A set OnOk replaces closing rather than adding to it, so that callback must close the
        /// dialog itself, for example through Close; Cancel and RequestClose follow the same rule.
        /// </summary>
        protected virtual void Ok()
        {
            if (OnOk != null)
            {
                OnOk(this);
            }
            else
            {
                this.Close();
            }
        }

        protected virtual void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel(this);
            }
            else
            {
                this.Close();
            }
        }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }

        #endregion
        #region public - Functions

        public void Close()
        {
            // With no handlers attached, nothing happens.
            this.DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public void RefreshPortsList()
        {
            // COMPort is left as it was, so after a refresh it can name a port that is no longer
            // listed.
            COMPorts.Clear();

            String[] ports = SerialPort.GetPortNames();
            // Default string ordering, not numeric: COM3, COM10, COM1 sorts to COM1, COM10, COM3.
            Array.Sort(ports);

            foreach (string port in ports)
            {
                COMPorts.Add(port);
            }
        }

        #endregion

        #endregion

        #region Events

        public event EventHandler DialogClosing;

        #endregion


        /// <summary>
        /// Set only by the constructor, true unless the caller passes false.
        /// </summary>
        public Boolean IsModal { get; private set; }
    }
}
