/*
 * Code-behind for the about window that opens its hyperlinks outside the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace SoldaNex.Views
{
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the address in its default program, and setting
            // Handled stops WPF from navigating inside the window.
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
            Process.Start(sInfo);
            e.Handled = true;
        }
    }
}
