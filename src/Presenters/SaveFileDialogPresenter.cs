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
    public class SaveFileDialogPresenter : IDialogBoxPresenter<SaveFileDialogViewModel>
    {
        /// <summary>
        /// Shows a modal save-file dialog and copies every setting back to the view model,
        /// confirmed or not.
        /// </summary>
        public void Show(SaveFileDialogViewModel vm)
        {
            var saveFileDialog = new SaveFileDialog()
            {
                FileName = vm.FileName,
                Filter = vm.Filter,
                InitialDirectory = vm.InitialDirectory,
                RestoreDirectory = vm.RestoreDirectory,
                Title = vm.Title,
                ValidateNames = vm.ValidateNames,
            };

            var result = saveFileDialog.ShowDialog();
            // A null or false result from ShowDialog both count as not confirmed.
            vm.Result = result.HasValue && result.Value;

            // These values are copied back even on cancel; check Result before using FileName.
            vm.FileName = saveFileDialog.FileName;
            vm.FileNames = saveFileDialog.FileNames;
            vm.Filter = saveFileDialog.Filter;
            vm.InitialDirectory = saveFileDialog.InitialDirectory;
            vm.RestoreDirectory = saveFileDialog.RestoreDirectory;
            vm.SafeFileName = saveFileDialog.SafeFileName;
            vm.SafeFileNames = saveFileDialog.SafeFileNames;
            vm.Title = saveFileDialog.Title;
            vm.ValidateNames = saveFileDialog.ValidateNames;
            vm.CheckFileExists = saveFileDialog.CheckFileExists;
        }
    }
}
