using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for ImageView.xaml
    /// </summary>
    public partial class ImageView : UserControl
    {
        /// <summary>
        /// Constructor only loads the XAML; this view adds no code-behind behaviour.
        /// </summary>
        public ImageView()
        {
            InitializeComponent();
        }
    }
}
