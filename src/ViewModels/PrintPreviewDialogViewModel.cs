/*
 * View model for a print preview dialog that holds a FlowDocument, the tab it belongs to and a
 * caption. Show adds the dialog to a collection the caller passes in. Cancel and RequestClose
 * first check for an optional delegate and otherwise call Close, which only raises DialogClosing.
 * The dialog is modal unless the constructor is told otherwise.
 */
using System;
using System.Windows.Documents;
using MvvmDialogs;
using MvvmDialogs.ViewModels;
using System.Collections.Generic;

namespace SoldaNex.ViewModels
{
    public class PrintPreviewDialogViewModel : ViewModelBase, IUserDialogViewModel
    {
        #region constructors
        /// <summary>
        /// isModal defaults to true, and IsModal cannot be changed after construction.
        /// </summary>
        public PrintPreviewDialogViewModel(bool isModal = true)
        {
            IsModal = isModal;
        }

        #endregion constructors

        #region destructor

        ~PrintPreviewDialogViewModel()
        {

            tab = null;
        }
        #endregion destructor			
        #region Commands						
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(p => Cancel());
            }
        }
        #endregion Commands
        #region Properties
        /// <summary>
        /// A plain auto-property that raises no PropertyChanged, so the document has to be assigned
        /// before the view binds to it; a later assignment will not refresh a binding.
        /// </summary>
        public FlowDocument FlowDoc { get; set;}
        ITabWindowViewModel tab;
        public ITabWindowViewModel Tab
        {
            get => tab;
            set
            {
                tab = value;
                OnPropertyChanged("Tab");
            }
        }

        string? _Caption;
        public string? Caption
        {
            get => _Caption;
            set
            {
                _Caption = value;
                OnPropertyChanged("Caption");
            }
        }

        #endregion Properties
        #region delegates
        /// <summary>
        /// Both delegates may be null; when one is set, it is called instead of Close.
        /// </summary>
        public Action<PrintPreviewDialogViewModel>? OnCancel{get; set;}        public Action<PrintPreviewDialogViewModel>? OnCloseRequest { get; set; }
        #endregion delegates
#region Events							
        protected virtual void Cancel()
        {

            if (OnCancel != null)
            {
                OnCancel(this);
            }
            else
            {
                Close();
            }
        }
        /// <summary>
        /// Only raises DialogClosing and holds no other state to release.
        /// </summary>
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Adding the dialog to the given collection is the whole of showing it; the caller chooses
        /// the collection.
        /// </summary>
        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }
        public bool IsModal { get; private set; }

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

        public event EventHandler? DialogClosing;
        #endregion Events
    }
}
