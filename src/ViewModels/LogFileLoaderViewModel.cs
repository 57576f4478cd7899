/*
 * Opens a log file chosen in a file dialog and shows a progress dialog while a worker thread
 * parses it. OpenLogFile creates this dialog view model, adds it to the main window's dialogs,
 * attaches a ProgressReporter and starts the thread. LoadFile reads the file, splits header from
 * body at its markers, and builds the model and tab view model that match the header's type. Back
 * on the UI dispatcher the tab is added and the dialog closed; Close clears mainVM, and the worker
 * reads that null as a cancel.
 */
namespace SoldaNex.ViewModels
{
    using MVVMHelperCore;
    using MvvmDialogs.ViewModels;
    using SoldaNex.ViewModels;
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;

    public class LogFileLoaderViewModel : ViewModelBase, IUserDialogViewModel
    {
        #region Private Properties
        /// <summary>
        /// Cleared by Close; Show needs it set, and the worker in OpenLogFile checks it for null to
        /// detect a cancel.
        /// </summary>
        private MainWindowViewModel mainVM;
        private string filename;
        private int progress;
        private ProgressReporter progressReporter;
        #endregion Private Properties

        #region Constructor/Destructor
        public LogFileLoaderViewModel(MainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        ~LogFileLoaderViewModel()
        {
            mainVM = null;
            progressReporter = null;
        }
        #endregion Constructor/Destructor

        #region Event Listeners
        /// <summary>
        /// Copies the reporter's current value into Progress, which raises a change for bindings.
        /// </summary>
        private void ProgressReporter_ProgressChanged(object sender, EventArgs e)
        {
            ProgressReporter progressReporter = (ProgressReporter)sender;
            Progress = progressReporter.Progress;
        }
        #endregion Event Handlers

        #region Commands
        public RelayCommand CancelCommand
        {
            get { return new RelayCommand(delegate (object p) { Cancel(); }); }
        }
        #endregion Commands

        #region Properties
        public bool IsModal { get; private set; }
        #endregion Properties

        #region Events
        public event EventHandler DialogClosing;
        #endregion Events

        #region Attributes
        public string Title
        {
            get
            {
                // Uses Filename as LoadFile sets it, without path or extension.
                return "Loading " + Filename;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }
            private set
            {
                filename = value;
                OnPropertyChanged("Filename");
            }
        }

        public int Progress
        {
            get
            {
                return progress;
            }
            private set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Moves the ProgressChanged subscription from the old reporter to the new one so only one
        /// reporter drives Progress; the value must not be null.
        /// </summary>
        public ProgressReporter ProgressReporter
        {
            get
            {
                return progressReporter;
            }
            private set
            {
                if (progressReporter != null)
                {
                    progressReporter.ProgressChanged -= ProgressReporter_ProgressChanged;
                }
                progressReporter = value;
                progressReporter.ProgressChanged += ProgressReporter_ProgressChanged;
                OnPropertyChanged("ProgressReporter");
            }
        }
        #endregion Attributes

        #region LogFile Methods
        /// <summary>
        /// Optional hooks that, when set, replace the default Close on cancel and on close request.
        /// </summary>
        public Action<LogFileLoaderViewModel> OnCancel { get; set; }
        public Action<LogFileLoaderViewModel> OnCloseRequest { get; set; }

        /// <summary>
        /// Show runs before the reporter is attached, and both happen before the thread starts, so
        /// the worker always finds vm.ProgressReporter set.
        /// </summary>
        public static void OpenLogFile(MainWindowViewModel mainVM)
        {
            var folderPath = ViewModelBase.GetFolderPath(mainVM, LogFileBaseViewModel.FolderName);

            OpenFileDialogViewModel dlg = new()
            {
                Title = Properties.Resources.LogFileOpenFileHeading,
                Filter = Properties.Resources.LogFileFilterPattern,
                Multiselect = false,
                InitialDirectory = folderPath,
            };
            if (dlg.Show(mainVM.Dialogs))
            {
                LogFileLoaderViewModel vm = new(mainVM);
                vm.Show();
                vm.ProgressReporter = new ProgressReporter(2);

                // Dispatcher.Invoke blocks the worker until the tab is added on the UI thread;
                // without an application the tab is added on the worker itself.
                var thread = new Thread(() =>
                {
                    var tab = vm.LoadFile(dlg.FileName, mainVM, vm.ProgressReporter);

                    if (tab != null)
                    {
                        // Final progress step, after the one LoadFile makes once the header is
                        // parsed.
                        vm.ProgressReporter.Increment();

                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // A Cancel on the UI thread has closed the dialog and cleared
                                // vm.mainVM, so the tab is dropped.
                                if (vm.mainVM == null)
                                    return;
                                mainVM.AddTab(tab);
                                vm.Close();
                            });
                        }
                        else
                        {
                            mainVM.AddTab(tab);
                            vm.Close();
                        }
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Returns the tab or null: failure paths show a message and return null, while an unknown
        /// file type returns null without a message.
        /// </summary>
        public ITabWindowViewModel LoadFile(string filename, MainWindowViewModel mainVM, ProgressReporter pr = null)
        {
            ITabWindowViewModel tab;

            try
            {
                Filename = Path.GetFileNameWithoutExtension(filename);
                string fileText = File.ReadAllText(filename);

                // Both markers must occur. The header is the text from the first ##ST up to, but
                // not including, the first ##EN, and the body starts at ##EN, so '##ST h ##EN d'
                // gives header '##ST h ' and body '##EN d'. If ##EN comes before ##ST the range
                // throws and the read-error message is shown.
                if (fileText.Contains("##EN") && fileText.Contains("##ST"))
                {
                    int st = fileText.IndexOf("##ST");
                    int en = fileText.IndexOf("##EN");

                    Models.LogFileHeader header = Models.LogFileHeader.LoadFromFile(fileText[st..en], filename, true, pr);

                    string body = fileText[en..];
                    pr?.Increment();

                    switch (header.Type)
                    {
                        // Screen images get the whole text, the raw file bytes and an offset
                        // computed from the ##EN position, instead of the body.
                        case Models.LogFileType.Screen_Image:
                            var fileBytes = File.ReadAllBytes(filename);
                            Models.LogFileScreen logFileScreen = new(header, fileText, fileBytes, en + 6, pr);
                            tab = new LogFileScreenViewModel(logFileScreen, mainVM);
                            break;
                        case Models.LogFileType.Peak_Level:
                            // The memo file sits beside the log with the same name and a .MEM
                            // extension, so run1.log pairs with run1.MEM; when that file is
                            // missing the memo is empty.
                            var pMemoFile = $"{Path.GetDirectoryName(filename)}\\{Path.GetFileNameWithoutExtension(filename)}.MEM";
                            var pMemo = "";
                            if (File.Exists(pMemoFile))
                            {
                                pMemo = File.ReadAllText(pMemoFile);
                            }
                            Models.LogFilePeak logFilePeak = new(header, body, pMemo, pMemoFile, false, pr);
                            tab = new LogFilePeakViewModel(logFilePeak, mainVM);
                            break;
                        case Models.LogFileType.Centre_Level:
                            var cMemoFile = $"{Path.GetDirectoryName(filename)}\\{Path.GetFileNameWithoutExtension(filename)}.MEM";
                            var cMemo = "";
                            if (File.Exists(cMemoFile))
                            {
                                cMemo = File.ReadAllText(cMemoFile);
                            }
                            Models.LogFileCentre logFileCentre = new(header, body, cMemo, cMemoFile, false, pr);
                            tab = new LogFileCentreViewModel(logFileCentre, mainVM);
                            break;
                        case Models.LogFileType.Full_Trace:
                            var fMemoFile = $"{Path.GetDirectoryName(filename)}\\{Path.GetFileNameWithoutExtension(filename)}.MEM";
                            var fMemo = "";
                            if (File.Exists(fMemoFile))
                            {
                                fMemo = File.ReadAllText(fMemoFile);
                            }
                            Models.LogFileFull logFileFull = new(header, body, fMemo, fMemoFile, false, pr);
                            tab = new LogFileFullViewModel(logFileFull, mainVM);
                            break;
                        default:
                            tab = null;
                            break;
                    }
                }
                else
                {
                    ShowMessage(new MessageBoxViewModel(Properties.Resources.LogFileOpenErrorMessage, Properties.Resources.LogFileOpenFileHeading), mainVM);
                    tab = null;
                }
            }
            catch (Exception)
            {
                ShowMessage(new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorFileRead,
                    Message = Properties.Resources.LogReadError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK,
                }, mainVM);
                tab = null;
            }

            return tab;
        }

        /// <summary>
        /// LoadFile runs on a worker thread, so a message goes into the UI-bound Dialogs through the
        /// application's dispatcher; without a running application it is shown directly.
        /// </summary>
        private static void ShowMessage(MessageBoxViewModel message, MainWindowViewModel mainVM)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(() => message.Show(mainVM.Dialogs));
            else
                message.Show(mainVM.Dialogs);
        }

        /// <summary>
        /// Calls OnCancel when set, otherwise closes; RequestClose follows the same pattern with
        /// OnCloseRequest.
        /// </summary>
        protected virtual void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel.Invoke(this);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Raises DialogClosing for the dialog host, then clears mainVM, which the loader thread
        /// reads as cancelled; Show fails after this because it needs mainVM.
        /// </summary>
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
            mainVM = null;
        }

        public void Show()
        {
            mainVM.Dialogs.Add(this);
        }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest.Invoke(this);
            }
            else
            {
                Close();
            }
        }
        #endregion LogFile Methods
    }
}
