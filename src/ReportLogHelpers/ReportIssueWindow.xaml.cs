using System.Windows;

namespace SoldaNex.ReportLogHelpers
{
    /// <summary>
    /// Interaction logic for ReportIssueWindow.  This window is the dialog that allows the user to enter
    /// a description of the issue they're experiencing.
    /// </summary>
    public partial class ReportIssueWindow : Window
    {
        /// <summary>
        /// Constructor.  This class is a dialog that allows the user to enter a description of the issue
        /// they're experiencing.
        /// </summary>
        public ReportIssueWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK button handler.  If the user chooses this button, we consider that a "yes".
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event parameters.</param>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and becomes ShowDialog's return value; it
            // throws if the window was opened with Show.
            DialogResult = true;
        }

        /// <summary>
        /// Cancel button handler.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event parameters.</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns false; Escape also lands here through the button's IsCancel.
            DialogResult = false;
        }
    }
}
