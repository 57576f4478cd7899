using SoldaNex.Properties;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MvvmDialogs.ViewModels;
using SoldaNex.ViewModels;

namespace SoldaNex.ReportLogHelpers
{
    /// <summary>
    /// Dialog that collects the user's description of a problem before the report is written.
    /// </summary>
    public class ReportIssueViewModel : ViewModelBase, IUserDialogViewModel
    {

        #region View Model's Binding Properties

        public RelayCommand GenerateReportCommand => new RelayCommand(p => GenerateReport());

        /// <summary>
        /// A close request is received when the dialog host invokes the RequestClose method, typically when cancel is invoked.
        /// </summary>
        public Action<ReportIssueViewModel> OnCloseRequest { get; set; }

        /// <summary>
        /// A report generate request is received when the dialog host invokes the GenerateReport method by clicking on the generate report button
        /// </summary>
        public Action<ReportIssueViewModel> OnGenerateReport { get; set; }

        /// <summary>
        /// The text to show on the Generate Report button in view. 
        /// This does not contain an underscore allowing access key support
        /// </summary>
        public string GenerateReportTitle
        {
            get { return Resources.AboutBoxGenerateReportTitle; }
        }

        private string userMessage;

        /// <summary>
        /// The user's message, as input in the view
        /// </summary>
        public string UserMessage
        {
            get { return userMessage; }
            set
            {
                userMessage = value;
                // The string must match the property name, or bound views won't update.
                OnPropertyChanged("UserMessage");
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Generates and writes the log files for internal WELRATIX-Bridge, dalrotro and pulse generator for reporting an issue to Dalrotro support team.
        /// </summary>
        /// <param name="dialogs">The manager for showing UI dialog to the user in the front end. For example showing the file save dialog to the user before proceeding with the writing of the report</param>
        public static void ReportIssue(ObservableCollection<IDialogViewModel> dialogs)
        {
            // Captured before the dialog opens, so the report reflects when the issue was raised,
            // not when the user finished typing.
            DateTime backupTime = DateTime.Now;
            // Status is recorded now, before the dialog waits on the user.
            ReportLogGeneration.RecordStatusData();
            new ReportIssueViewModel(isModal: true)
            {
                OnGenerateReport = (ReportIssueViewModel sender) =>
                {
                    // UserMessage is null if the user typed nothing.
                    ReportLogGeneration.WriteData(dialogs, currentTime: backupTime, extraData: sender.UserMessage);
                    // GenerateReport calls Close again after this callback, so DialogClosing can
                    // be raised twice on this path.
                    sender.Close();
                },
                OnCloseRequest = (ReportIssueViewModel sender) =>
                {
                    sender.Close();
                }
            }.Show(dialogs);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Describes the state of the ReportIssueViewModel. Whether modal or not. Modal is a focus based UI state that doesnt allow interacting with other screens, until its closed
        /// </summary>
        /// <param name="isModal">Whether the Report Issue UI will be modal or not</param>
        public ReportIssueViewModel(bool isModal = true)
        {
            IsModal = isModal;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The callback runs while the dialog is still open, and Close follows even when no
        /// callback is set.
        /// </summary>
        protected virtual void GenerateReport()
        {
            OnGenerateReport?.Invoke(this);
            Close();
        }

        #endregion

        #region IDialogViewModel Interface Functions

        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// To open the UI showing the input message, file save dialog to save the report
        /// </summary>
        /// <param name="collection">The UI Dialog queue that the ReportIssue window will be added into</param>
        public void Show(IList<IDialogViewModel> collection)
        {
            // Adding to the collection is what makes the dialog host display it.
            collection.Add(this);
        }

        #endregion

        #region IUserDialogViewModel Interface Functions

        public bool IsModal { get; private set; }

        /// <summary>
        /// Without a handler, cancel still closes the dialog.
        /// </summary>
        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }

            else
            {
                Close();
            }
        }

        #endregion

        #region IDialogViewModel Interface Event(s)

        public event EventHandler DialogClosing;

        #endregion
    }
}
