// Stand-in for the MvvmDialogs library: the view model of a dialog that is a window of the
// program's own (as opposed to a presenter-shown system dialog).
using System;

namespace MvvmDialogs.ViewModels
{
    /// <summary>
    /// A dialog view model shown in its own window.
    /// </summary>
    public interface IUserDialogViewModel : IDialogViewModel
    {
        /// <summary>
        /// True to show the window with ShowDialog, false to show it alongside the main window.
        /// </summary>
        bool IsModal { get; }

        /// <summary>
        /// Called when the user closes the window; the view model raises DialogClosing if it
        /// agrees to close.
        /// </summary>
        void RequestClose();

        /// <summary>
        /// Raised by the view model to close its window.
        /// </summary>
        event EventHandler DialogClosing;
    }
}
