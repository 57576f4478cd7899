/*
 * Code-behind for the live-image view; the constructor only builds the XAML-defined content and
 * adds no logic.
 */
using System.Windows;
using System.Windows.Controls;


using Microsoft.Win32;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for LiveImageView.xaml
    /// </summary>
    public partial class LiveImageView : UserControl
    {
        public LiveImageView()
        {
            InitializeComponent();
        }
    }
}
