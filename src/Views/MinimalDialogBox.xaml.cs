using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for MinimalDialogBox.xaml
    /// </summary>
    public partial class MinimalDialogBox : Window
    {
        /// <summary>
        /// Only loads its XAML; the class adds no members of its own.
        /// </summary>
        public MinimalDialogBox()
        {
            InitializeComponent();
        }
    }
}
