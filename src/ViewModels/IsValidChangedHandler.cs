/*
 * Handler signature for validity changes, passing validation event data.
 */
namespace SoldaNex.ViewModels;

public delegate void IsValidChangedHandler(object sender, ViewModelUIValidationEventArgs data);
