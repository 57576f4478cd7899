using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for NewFileDialogBox.xaml
    /// </summary>
    public partial class NewFileDialogBox : Window
    {
        /// <summary>
        /// Layout and bindings are defined in the XAML; the constructor only loads them.
        /// </summary>
        public NewFileDialogBox()
        {
            InitializeComponent();
        }
    }
}
