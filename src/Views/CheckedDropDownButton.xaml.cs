/*
 * A toggle control with a check state, a label and a menu, each held in a dependency property.
 * Each CLR setter writes the dependency property and then raises PropertyChanged. ToggleCommand
 * flips Ticked through that same setter.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SoldaNex.ViewModels;

namespace SoldaNex.Views
{
    public partial class CheckedDropDownButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Ticked starts as true, so the mark shows until something clears it.
        /// </summary>
        public static readonly DependencyProperty TickedProperty = DependencyProperty.Register("Ticked", typeof(bool), typeof(CheckedDropDownButton), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty MainMenuProperty = DependencyProperty.Register("MainMenu", typeof(Menu), typeof(CheckedDropDownButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CheckedDropDownButton), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// The command to execute
        /// </summary>
        public ICommand ToggleCommand
        {
            get
            {
                // A new RelayCommand is built on each get. It ignores its parameter and just calls
                // ToggleTicked.
                return new RelayCommand(
                    p =>
                    {
                        ToggleTicked();
                    }
                );
            }
        }


        /// <summary>
        /// true if toggle is on.
        /// </summary>
        public bool Ticked
        {
            get { return (bool)GetValue(TickedProperty); }
            set
            {
                // PropertyChanged is raised only when code uses this CLR wrapper. WPF bindings and
                // XAML call SetValue directly, so those changes skip OnPropertyChanged.
                SetValue(TickedProperty, value);
                OnPropertyChanged("Ticked");
            }
        }

        /// <summary>
        /// the selection menu
        /// </summary>
        public Menu MainMenu
        {
            get { return (Menu)GetValue(MainMenuProperty); }
            set
            {
                SetValue(MainMenuProperty, value);
                OnPropertyChanged("MainMenu");
            }
        }

        /// <summary>
        /// The text to display following the mark
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the check prevents a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ToggleTicked()
        {
            // Goes through the Ticked setter rather than SetValue so that PropertyChanged also
            // fires, e.g. true becomes false and "Ticked" is raised once.
            Ticked = !Ticked;
        }

        public CheckedDropDownButton()
        {
            InitializeComponent();
        }

    }
}
