/*
 * Handler signature used for save and print availability changes, passing validation data.
 */
namespace SoldaNex.ViewModels;

public delegate void CanSaveChangedHandler(object sender, ViewModelUIValidationEventArgs data);
