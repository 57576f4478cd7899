using Microsoft.WindowsAPICodePack.Dialogs;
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
    public class FolderBrowserPresenter : IDialogBoxPresenter<FolderBrowserViewModel>
    {
        /// <summary>
        /// Opens a folder picker with the view model's settings and copies the outcome back. The
        /// view model is only updated when the user confirms, so a cancel leaves its earlier values
        /// in place.
        /// </summary>
        public void Show(FolderBrowserViewModel vm)
        {
            var folderBrowser = new CommonOpenFileDialog()
            {
                Multiselect = vm.Multiselect,
                IsFolderPicker = true,
                DefaultDirectory = vm.DefaultDirectory,
                Title = vm.Title,
                EnsurePathExists = vm.EnsurePathExists,
                InitialDirectory = vm.InitialDirectory,
                RestoreDirectory = vm.RestoreDirectory
            };

            var result = folderBrowser.ShowDialog();
            // Result is true only for Ok; any other dialog result, including a cancel, is reported
            // as false.
            vm.Result = result == CommonFileDialogResult.Ok;

            if (result == CommonFileDialogResult.Ok)
            {
                // FileName holds the chosen folder path here, since the dialog runs as a folder
                // picker.
                vm.Multiselect = folderBrowser.Multiselect;
                vm.FileName = folderBrowser.FileName;
                vm.InitialDirectory = folderBrowser.InitialDirectory;
                vm.RestoreDirectory = folderBrowser.RestoreDirectory;
                vm.Title = folderBrowser.Title;
            }
        }
    }
}
