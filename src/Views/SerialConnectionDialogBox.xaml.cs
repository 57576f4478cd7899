/*
 * Code-behind for the serial connection dialog window; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for SerialConnectionDialogBox.xaml
    /// </summary>
    public partial class SerialConnectionDialogBox : Window
    {
        public SerialConnectionDialogBox()
        {
            InitializeComponent();
        }
    }
}
