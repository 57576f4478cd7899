using System;

namespace SoldaNex.Models
{
    /// <summary>
    /// Asks the owner of a model to close its tab, with or without a message for the user.
    /// </summary>
    public class CloseRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseRequestedEventArgs"/> class.
        /// </summary>
        /// <param name="showMessage">Whether the message is shown before the tab closes.</param>
        /// <param name="message">The message to show.</param>
        public CloseRequestedEventArgs(bool showMessage, string message)
        {
            ShowMessage = showMessage;
            Message = message;
        }

        /// <summary>
        /// Gets a value indicating whether the message is shown before the tab closes.
        /// </summary>
        public bool ShowMessage { get; }

        /// <summary>
        /// Gets the message to show.
        /// </summary>
        public string Message { get; }
    }
}
