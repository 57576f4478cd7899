/*
 * Code-behind for a view that relies on a LogFilePeakViewModel DataContext. When pushing text to
 * the source throws, saving is switched off, and loaded text boxes copy their binding's validation
 * rules into the view model.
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
    /// Interaction logic for LogFilePeakView.xaml
    /// </summary>
    public partial class LogFilePeakView : UserControl
    {
        public LogFilePeakView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Follows WPF's update-source exception filter signature; the string returned stands in
        /// for the exception as error content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as ViewModels.LogFilePeakViewModel).CanSave = false;
            return $"This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModels.LogFilePeakViewModel viewModel = this.DataContext as ViewModels.LogFilePeakViewModel;
            // Needs a Text binding; each Loaded event appends this box's validation rules to the
            // view model anew.
            foreach (ValidationRule rule in ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
