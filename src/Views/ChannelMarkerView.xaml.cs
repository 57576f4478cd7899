/*
 * Code-behind for the channel marker editor: when a text box loads, it copies the validation rules
 * on that box's Text binding into the view model's Rules collection. When an update to the binding
 * source throws, ReturnExceptionHandler marks the view model invalid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    public partial class ChannelMarkerView : UserControl
    {
        /// <summary>
        /// Has the UpdateSourceExceptionFilterCallback shape, so the string it returns becomes the
        /// content of the binding's validation error.
        /// </summary>
        object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (DataContext as ViewModels.ChannelMarkerViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }
        public ChannelMarkerView()
        {
            InitializeComponent();
        }
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.ChannelMarkerViewModel;
            // Requires the sender to be a TextBox with a Text binding and DataContext to be a
            // ChannelMarkerViewModel when Loaded fires.
            var bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            var rules = bindingExpression.ParentBinding.ValidationRules;
            foreach (var rule in rules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
