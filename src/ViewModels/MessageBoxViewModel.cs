using MvvmDialogs.ViewModels;
using System.Collections.Generic;
using System.Windows;

namespace SoldaNex.ViewModels
{
    /**** class MessageBoxViewModel ****/
    /// <summary>
    /// A message box, shown by MessageBoxPresenter when added to the dialogs collection.
    /// </summary>
    public class MessageBoxViewModel : IDialogViewModel
    {
        public MessageBoxViewModel(string message = "", string caption = "")
        {
            Message = message;
            Caption = caption;
        }
        /***** Caption *****/
        public string Caption { get; set; }
        /***** Message *****/
        public string Message { get; set; }
        /***** Buttons *****/
        public MessageBoxButton Buttons { get; set; } = MessageBoxButton.OK;
        /***** Image *****/
        public MessageBoxImage Image { get; set; } = MessageBoxImage.None;
        /***** Result *****/
        public MessageBoxResult Result { get; set; }
        /***** Show *****/
        /// <summary>
        /// Shows the box and returns the button the user pressed.
        /// </summary>
        public MessageBoxResult Show(IList<IDialogViewModel> collection)
        {
            // Adding the view model to the collection is what displays the dialog, so Result is
            // read only after that call returns.
            collection.Add(this);
            return Result;
        }
    }
}
