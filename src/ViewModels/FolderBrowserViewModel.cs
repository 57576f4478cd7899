/*
 * Wraps the settings of a folder-picking dialog as a view model. Show adds the instance to the
 * dialog collection passed in, and then returns Result.
 */
using MvvmDialogs.ViewModels;
using System.Collections.Generic;

namespace SoldaNex.ViewModels
{
    /**** class FolderBrowserViewModel ****/
    public class FolderBrowserViewModel : IDialogViewModel
    {
        /***** Multiselect *****/
        public bool Multiselect { get; set; }
        /***** FileName *****/
        public string? FileName { get; set; }
        /***** DefaultDirectory *****/
        public string? DefaultDirectory { get; set; }
        /***** InitialDirectory *****/
        public string? InitialDirectory { get; set; }
        /***** RestoreDirectory *****/
        public bool RestoreDirectory { get; set; }
        /***** EnsurePathExists *****/
        public bool EnsurePathExists { get; set; }
        /***** Title *****/
        public string? Title { get; set; }
        /***** Result *****/
        public bool Result { get; set; }
        /***** Show *****/
        public bool Show(IList<IDialogViewModel> collection)
        {
            // Result is read only after Add returns, so the caller gets whatever value Result
            // holds at that moment.
            collection.Add(this);
            return Result;
        }
    }
}
