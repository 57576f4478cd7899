/*
 * Code-behind for a view that expects a LogFileFullViewModel as its DataContext. An exception
 * while updating the source disables saving, and each text box, once loaded, gives its binding's
 * validation rules to the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for LogFileFullView.xaml
    /// </summary>
    public partial class LogFileFullView : UserControl
    {
        public LogFileFullView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has the signature of WPF's update-source exception filter; the returned string becomes
        /// the error content shown.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as ViewModels.LogFileFullViewModel).CanSave = false;
            return $"This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModels.LogFileFullViewModel viewModel = this.DataContext as ViewModels.LogFileFullViewModel;
            // Text must be bound here, and each Loaded event appends the same rules to the view
            // model again.
            foreach (ValidationRule rule in ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
