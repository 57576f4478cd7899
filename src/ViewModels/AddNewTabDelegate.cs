/*
 * Handler signature for a request to open content in a new tab.
 */
namespace SoldaNex.ViewModels;

public delegate void AddNewTabHandler(object sender, AddNewTabEventArgs data);
