/*
 * Handler signature for validation results, as raised by IViewModelUIRule.ValidationDone.
 */
namespace SoldaNex.ViewModels;

public delegate void ViewModelValidationHandler(object sender, ViewModelUIValidationEventArgs e);
