/*
 * Code-behind for a view whose DataContext must be a LogFileCentreViewModel. A failed
 * text-to-source update turns off saving, and each loaded text box hands its binding's validation
 * rules to the view model.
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
    /// Interaction logic for LogFileCentreView.xaml
    /// </summary>
    public partial class LogFileCentreView : UserControl
    {
        public LogFileCentreView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fits WPF's update-source exception filter signature; the returned string is used as the
        /// validation error content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as ViewModels.LogFileCentreViewModel).CanSave = false;
            return $"This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModels.LogFileCentreViewModel viewModel = this.DataContext as ViewModels.LogFileCentreViewModel;
            // Requires a binding on Text; every Loaded event adds this box's rules to the view
            // model once more.
            foreach (ValidationRule rule in ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
