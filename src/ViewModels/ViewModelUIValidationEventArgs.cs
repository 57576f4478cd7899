/*
 * Event arguments carrying one validity flag, set at construction and writable by handlers
 * afterwards.
 */
using System;

namespace SoldaNex.ViewModels
{
    public class ViewModelUIValidationEventArgs : EventArgs
    {
        public bool IsValid { get; set; }

        public ViewModelUIValidationEventArgs(bool valid)
        {
            IsValid = valid;
        }
    }
}
