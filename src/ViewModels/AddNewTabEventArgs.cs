/*
 * Event arguments carrying a single Tab, set at construction and settable afterwards.
 */
using System;

namespace SoldaNex.ViewModels
{
    public class AddNewTabEventArgs : EventArgs
    {
        public Tab NewTab { get; set; }

        public AddNewTabEventArgs(Tab newTab)
        {
            NewTab = newTab;
        }

    }
}
