using MvvmDialogs.ViewModels;
using System.Collections.Generic;

namespace SoldaNex.ViewModels
{
    /**** class OpenFileDialogViewModel ****/
    /// <summary>
    /// An open-file dialog, shown by OpenFileDialogPresenter when added to the dialogs collection.
    /// </summary>
    public class OpenFileDialogViewModel : IDialogViewModel
    {
        /***** Multiselect *****/
        public bool Multiselect { get; set; }
        /***** ReadOnlyChecked *****/
        public bool ReadOnlyChecked { get; set; }
        /***** ShowReadOnly *****/
        public bool ShowReadOnly { get; set; }
        /***** FileName *****/
        public string? FileName { get; set; }
        /***** FileNames *****/
        public string[]? FileNames { get; set; }
        /***** Filter *****/
        public string? Filter { get; set; }
        /***** InitialDirectory *****/
        public string? InitialDirectory { get; set; }
        /***** RestoreDirectory *****/
        public bool RestoreDirectory { get; set; }
        /***** SafeFileName *****/
        public string? SafeFileName { get; set; }
        /***** SafeFileNames *****/
        public string[]? SafeFileNames { get; set; }
        /***** Title *****/
        public string? Title { get; set; }
        /***** ValidateNames *****/
        public bool ValidateNames { get; set; }
        /***** Result *****/
        public bool Result { get; set; }
        /***** Show *****/
        /// <summary>
        /// Shows the dialog and returns true when the user chose a file.
        /// </summary>
        public bool Show(IList<IDialogViewModel> collection)
        {
            // Adding the view model to the collection is what displays the dialog, so Result is
            // read only after that call returns.
            collection.Add(this);
            return Result;
        }
    }
}
