/*
 * A button control that carries a label, a command, a drop-down menu and extra content, all stored
 * as dependency properties. Each CLR setter writes its dependency property and then raises
 * PropertyChanged with the property's name. The control only stores these values; nothing in this
 * code runs Command itself.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SoldaNex.Views
{
    public partial class DropDownButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// MainContent, MainMenu and Command default to null and Text defaults to an empty string,
        /// so a new button has no menu or command.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty = DependencyProperty.Register("MainContent", typeof(ContentControl), typeof(DropDownButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MainMenuProperty = DependencyProperty.Register("MainMenu", typeof(Menu), typeof(DropDownButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DropDownButton), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(DropDownButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The command to execute
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Bindings and XAML set the value through SetValue directly, so this
                // PropertyChanged call runs only when code assigns the CLR property.
                SetValue(CommandProperty, value);                
                OnPropertyChanged("Command");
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
        /// The content to display following the mark
        /// </summary>
        public ContentControl MainContent
        {
            get { return (ContentControl)GetValue(MainContentProperty); }
            set
            {
                SetValue(MainContentProperty, value);
                OnPropertyChanged("MainContent");
            }
        }

        /// <summary>
        /// The string display on top of button;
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
            // The null check covers the case of no subscribers, where invoking the event would
            // throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public DropDownButton()
        {
            InitializeComponent();
        }

    }
}
