using System.Windows;


using SoldaNex.ViewModels;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for LogFileLoaderView.xaml
    /// </summary>
    public partial class LogFileLoaderView : Window
    {
        /// <summary>
        /// A Window rather than a UserControl, and only its XAML is loaded here.
        /// </summary>
        public LogFileLoaderView()
        {
            InitializeComponent();
        }
    }
}
