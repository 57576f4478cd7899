/*
 * Code-behind that passes the text boxes' validation rules to TraceViewModel and blocks saving
 * when a bound value can't be written back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SoldaNex.ViewModels;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for TraceView.xaml
    /// Source adapted from https://stackoverflow.com/questions/27531943/display-validationerror-for-bound-property-in-usercontrol
    /// </summary>
    public partial class TraceView : UserControl
    {
        public TraceView()
        {
            InitializeComponent();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each TextBox's Loaded event and appends every rule on its Text binding to
            // the view model's Rules, so a box loaded twice adds its rules twice.
            var viewModel = this.DataContext as TraceViewModel;
            var binding = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).ParentBinding;

            foreach (var rule in binding.ValidationRules)
            {
                viewModel.Rules.Add(rule);
            }
        }

        /// <summary>
        /// Used as an update-source exception filter. It clears CanSave and returns a string that
        /// WPF takes as the validation error's content instead of rethrowing.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            var ViewModel = (this.DataContext as TraceViewModel);
            ViewModel.CanSave = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }
    }
}
