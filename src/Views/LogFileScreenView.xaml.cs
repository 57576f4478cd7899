/*
 * Code-behind for the log-file screen view; it only loads its XAML content and keeps no state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for LogFileScreenView.xaml
    /// </summary>
    public partial class LogFileScreenView : UserControl
    {
        public LogFileScreenView()
        {
            InitializeComponent();
        }
    }
}
