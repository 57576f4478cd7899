// Stand-in for the Microsoft-WindowsAPICodePack library: CommonOpenFileDialog as a folder picker,
// handing on to WPF's own OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How the user closed the dialog.
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    /// <summary>
    /// Lets the user choose a folder.
    /// </summary>
    public class CommonOpenFileDialog
    {
        /// <summary>
        /// Gets or sets whether several folders may be chosen.
        /// </summary>
        public bool Multiselect { get; set; }

        /// <summary>
        /// Gets or sets whether folders rather than files are chosen; OpenFolderDialog always
        /// chooses folders.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// Gets or sets the folder shown when the dialog has no recent folder.
        /// </summary>
        public string DefaultDirectory { get; set; }

        /// <summary>
        /// Gets or sets the dialog title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets whether the chosen folder must exist; OpenFolderDialog only returns
        /// existing folders.
        /// </summary>
        public bool EnsurePathExists { get; set; }

        /// <summary>
        /// Gets or sets the folder shown first.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets whether the current directory is put back after the dialog.
        /// </summary>
        public bool RestoreDirectory { get; set; }

        /// <summary>
        /// Gets the chosen folder.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog and returns Ok when the user chose a folder.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog
            {
                Multiselect = Multiselect,
                DefaultDirectory = DefaultDirectory,
                Title = Title,
                InitialDirectory = InitialDirectory
            };

            string currentDirectory = Environment.CurrentDirectory;
            bool chosen = dialog.ShowDialog() == true;
            if (RestoreDirectory)
            {
                Environment.CurrentDirectory = currentDirectory;
            }

            if (!chosen)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}
