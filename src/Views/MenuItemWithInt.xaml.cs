/*
 * Menu item with extra string and int dependency properties, usable as binding targets or set from
 * styles. Each CLR setter writes its dependency property and then raises PropertyChanged.
 * INotifyPropertyChanged listeners therefore hear only of assignments made through these setters,
 * while values set by bindings, styles or SetValue change the property without that event. The
 * static constructor gives the control its own default style key.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/dotnet/desktop/wpf/controls/how-to-make-a-custom-control-inherit-from-system-windows-controls-menuitem?view=netdesktop-8.0
    /// </summary>
    public class MenuItemWithInt : MenuItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults are empty strings for the texts and 0 for the three ints, so MinValue and
        /// MaxValue both start at 0.
        /// </summary>
        public static readonly DependencyProperty StartTextProperty =
            DependencyProperty.Register("StartText", typeof(string),
            typeof(MenuItemWithInt), new FrameworkPropertyMetadata(""));

        public static readonly DependencyProperty EndTextProperty =
            DependencyProperty.Register("EndText", typeof(string),
            typeof(MenuItemWithInt), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Nothing here clamps CountValue to the MinValue to MaxValue range; any int is stored as
        /// given.
        /// </summary>
        public static readonly DependencyProperty CountValueProperty =
            DependencyProperty.Register("CountValue", typeof(int),
            typeof(MenuItemWithInt), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int),
            typeof(MenuItemWithInt), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int),
            typeof(MenuItemWithInt), new FrameworkPropertyMetadata(0));

        public event PropertyChangedEventHandler? PropertyChanged;
        
        static MenuItemWithInt()
        {
            // Makes WPF look up a default style keyed to MenuItemWithInt instead of reusing
            // MenuItem's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemWithInt), new FrameworkPropertyMetadata(typeof(MenuItemWithInt)));
        }

        internal void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the notification is skipped.
            if(this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string StartText
        {
            get { return (string)GetValue(StartTextProperty); }
            set 
            {
                // The dependency property is set first, so a PropertyChanged handler that reads
                // StartText sees the new value.
                SetValue(StartTextProperty, value);
                OnPropertyChanged("StartText");
            }
        }

        public string EndText
        {
            get { return (string)GetValue(EndTextProperty); }
            set 
            {
                SetValue(EndTextProperty, value);
                OnPropertyChanged("EndText");
            }
        }

        public int CountValue
        {
            get { return (int)GetValue(CountValueProperty); }
            set 
            {
                SetValue(CountValueProperty, value);
                OnPropertyChanged("CountValue");
            }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set
            {
                SetValue(MinValueProperty, value);
                OnPropertyChanged("MinValue");
            }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set 
            {
                SetValue(MaxValueProperty, value);
                OnPropertyChanged("MaxValue");
            }
        }
    }
}
