using System.Windows;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for CustomDialogBox.xaml
    /// </summary>
    public partial class CustomDialogBox : Window
    {
        /// <summary>
        /// Constructor only loads the XAML; the window adds no code-behind behaviour.
        /// </summary>
        public CustomDialogBox()
        {
            InitializeComponent();
        }
    }
}
