// Stand-in for the MvvmDialogs library: a presenter shows a dialog that is not a window of the
// program's own (message box, file and folder pickers) for a view model of type T.
using MvvmDialogs.ViewModels;

namespace MvvmDialogs.Presenters
{
    /// <summary>
    /// Shows the dialog for a view model and writes the outcome back into it.
    /// </summary>
    public interface IDialogBoxPresenter<T> where T : IDialogViewModel
    {
        /// <summary>
        /// Shows the dialog and returns when it is closed.
        /// </summary>
        void Show(T viewModel);
    }
}
