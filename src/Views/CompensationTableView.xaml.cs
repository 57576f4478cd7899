/*
 * Code-behind for the compensation table editor: each loaded text box adds the validation rules on
 * its Text binding to the view model's Rules collection. If a binding update throws,
 * ReturnExceptionHandler sets CanSave to false so the table can't be saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    public partial class CompensationTableView : UserControl
    {
        /// <summary>
        /// Has the UpdateSourceExceptionFilterCallback shape, and the returned string becomes the
        /// validation error content.
        /// </summary>
        object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (DataContext as ViewModels.CompensationTableViewModel).CanSave = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }
        public CompensationTableView()
        {
            InitializeComponent();
        }
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.CompensationTableViewModel;
            // Requires the sender to be a TextBox with a Text binding and DataContext to be a
            // CompensationTableViewModel at load time.
            var bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            var rules = bindingExpression.ParentBinding.ValidationRules;
            foreach (var rule in rules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
