// Stand-in for the MvvmDialogs library: the marker interface of every dialog view model that is
// shown by adding it to the main window's Dialogs collection.
namespace MvvmDialogs.ViewModels
{
    /// <summary>
    /// A view model that DialogBehavior shows when it is added to the bound collection.
    /// </summary>
    public interface IDialogViewModel
    {
    }
}
