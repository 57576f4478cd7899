using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for QuickStartView.xaml
    /// </summary>
    public partial class QuickStartView : UserControl
    {
        /// <summary>
        /// Layout and bindings are defined in the XAML; the constructor only loads them.
        /// </summary>
        public QuickStartView()
        {
            InitializeComponent();
        }
    }
}
