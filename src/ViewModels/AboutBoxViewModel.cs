/*
 * Exposes the About dialog's text (program name, version, platform details) and routes its OK,
 * close and report actions through optional callbacks. NewAboutBox wires those callbacks: OK and
 * close requests both close the dialog, and the report action opens the issue-report dialog in the
 * same dialog list. Showing the dialog means adding this view model to the main window's dialog
 * list. Closing means raising DialogClosing for whatever listens to that list. When a callback is
 * left null, Ok and RequestClose fall back to Close, so the dialog can still be dismissed.
 */
using MvvmDialogs.ViewModels;
using SoldaNex.ReportLogHelpers;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Utility;

namespace SoldaNex.ViewModels
{
    public class AboutBoxViewModel : ViewModelBase, IUserDialogViewModel
    {
        public AboutBoxViewModel(bool isModal = true)
        {
            IsModal = isModal;
        }

        /// <summary>
        /// A new RelayCommand is built on every read, with no can-execute predicate, so the OK
        /// button is always enabled.
        /// </summary>
        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        Ok());
            }
        }

        /// <summary>
        /// Built fresh on each read like OkCommand; when OnGenerateReport is null, running it does
        /// nothing.
        /// </summary>
        public RelayCommand GenerateReportCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        GenerateReport());
            }
        }

        public Action<AboutBoxViewModel> OnOk { get; set; }

        public Action<AboutBoxViewModel> OnCloseRequest { get; set; }

        public Action<AboutBoxViewModel> OnGenerateReport { get; set; }

        public string GenerateReportTitle => Properties.Resources.AboutBoxGenerateReportTitle;

        public string ProgramName => Properties.Resources.Title;

        public string Version
        {
            get
            {
                System.Version version = Assembly.GetEntryAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        public string Platform
        {
            get
            {
                // Builds multi-line text: the OS line, a ".Net Versions" heading line, then
                // whatever HardwareDetails.GetNetCoreVersions returns.
                return "OS: " + RuntimeInformation.OSDescription + "\n" +
                    ".Net Versions\n" +
                    HardwareDetails.GetNetCoreVersions();
            }
        }

        public string AboutTitle => Properties.Resources.AboutTitle + " " + Properties.Resources.Title;

        /// <summary>
        /// The report callback captures mainVM so that the issue-report dialog goes into the same
        /// Dialogs list as this box.
        /// </summary>
        public static void NewAboutBox(MainWindowViewModel mainVM)
        {
            AboutBoxViewModel viewModel = new AboutBoxViewModel()
            {
                OnOk = (AboutBoxViewModel sender) =>
                {
                    sender.Close();
                },
                OnCloseRequest = (AboutBoxViewModel sender) =>
                {
                    sender.Close();
                },
                OnGenerateReport = (AboutBoxViewModel sender) =>
                {
                    ReportIssueViewModel.ReportIssue(mainVM.Dialogs);
                }
            };

            viewModel.Show(mainVM.Dialogs);
        }

        protected virtual void Ok()
        {
            if (OnOk != null)
            {
                OnOk(this);
            }
            else
            {
                Close();
            }
        }

        protected virtual void GenerateReport()
        {
            OnGenerateReport?.Invoke(this);
        }

        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Adds without checking for an existing entry, so calling it twice puts the dialog in the
        /// list twice.
        /// </summary>
        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        /// <summary>
        /// Called when the window asks to close; it uses the same fallback to Close as Ok, so a
        /// missing callback never leaves the dialog stuck open.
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

        public event EventHandler DialogClosing;
    }
}
