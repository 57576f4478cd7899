/*
 * Main window code-behind that creates its own MainWindowViewModel and lets that view model handle
 * window closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SoldaNex.ViewModels;
using MenuItem = SoldaNex.Views.MenuItemWithInt;
using Microsoft.Win32;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // A new view model is created for each window, and all XAML content inherits it as its
            // DataContext.
            this.DataContext = new MainWindowViewModel();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                // The CancelEventArgs are handed to the view model, which can cancel the close. If
                // DataContext is not this view model, closing simply proceeds.
                viewModel.CloseWindow(e);
            }
        }
    }
}
