using Microsoft.Win32;
using MvvmDialogs.Presenters;
using SoldaNex.ViewModels;

namespace SoldaNex.Presenters
{
    /// <summary>
    /// I have opted to follow MvvmDialogs implementation to make it play nice with the base interface.
    /// However the presenter perform the dialog box logic instead of the view models, this give more flexibility in 
    /// dialog display and allows us to mock the presenter via an interface. This allowing us to bypass displaying the 
    /// dialog box when performing complex tests.
    /// </summary>
    public class OpenFileDialogPresenter : IDialogBoxPresenter<OpenFileDialogViewModel>
    {
        /// <summary>
        /// Shows a modal open-file dialog and copies every dialog setting back to the view model,
        /// whether the user confirmed or cancelled.
        /// </summary>
        public void Show(OpenFileDialogViewModel vm)
        {
            var openFileDialog = new OpenFileDialog()
            {
                Multiselect = vm.Multiselect,
                ReadOnlyChecked = vm.ReadOnlyChecked,
                ShowReadOnly = vm.ShowReadOnly,
                FileName = vm.FileName,
                Filter = vm.Filter,
                InitialDirectory = vm.InitialDirectory,
                RestoreDirectory = vm.RestoreDirectory,
                Title = vm.Title,
                ValidateNames = vm.ValidateNames
            };

            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; a null or false result both count as not
            // confirmed.
            vm.Result = result.HasValue && result.Value;

            // The copy-back runs even on cancel, so callers must check Result before trusting
            // FileName or FileNames.
            vm.Multiselect = openFileDialog.Multiselect;
            vm.ReadOnlyChecked = openFileDialog.ReadOnlyChecked;
            vm.ShowReadOnly = openFileDialog.ShowReadOnly;
            vm.FileName = openFileDialog.FileName;
            vm.FileNames = openFileDialog.FileNames;
            vm.Filter = openFileDialog.Filter;
            vm.InitialDirectory = openFileDialog.InitialDirectory;
            vm.RestoreDirectory = openFileDialog.RestoreDirectory;
            vm.SafeFileName = openFileDialog.SafeFileName;
            vm.SafeFileNames = openFileDialog.SafeFileNames;
            vm.Title = openFileDialog.Title;
            vm.ValidateNames = openFileDialog.ValidateNames;
        }
    }
}
