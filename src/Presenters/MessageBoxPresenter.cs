using System.Windows;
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
    public class MessageBoxPresenter : IDialogBoxPresenter<MessageBoxViewModel>
    {
        /// <summary>
        /// Shows a modal message box and stores which button the user pressed in the view model.
        /// </summary>
        public void Show(MessageBoxViewModel vm)
        {
            // Blocks until the box is closed, so Result is set before Show returns.
            vm.Result = MessageBox.Show(vm.Message, vm.Caption, vm.Buttons, vm.Image);
        }
    }
}
