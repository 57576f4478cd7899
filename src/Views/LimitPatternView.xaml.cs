/*
 * Code-behind for a view whose DataContext must be a LimitPatternViewModel. A text update that
 * throws turns off saving, and each loaded text box passes its binding's validation rules to the
 * view model.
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
    /// Interaction logic for LimitPatternView.xaml
    /// </summary>
    public partial class LimitPatternView : UserControl
    {
        public LimitPatternView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Matches WPF's update-source exception filter signature; the returned string becomes the
        /// validation error's content instead of the exception.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as ViewModels.LimitPatternViewModel).CanSave = false;
            return $"This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModels.LimitPatternViewModel viewModel = this.DataContext as ViewModels.LimitPatternViewModel;
            // The Text property must be bound, and each Loaded event appends this box's rules to
            // the view model again.
            foreach (ValidationRule rule in ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules)
            {
                viewModel.Rules.Add(rule);
            }
        }
    }
}
