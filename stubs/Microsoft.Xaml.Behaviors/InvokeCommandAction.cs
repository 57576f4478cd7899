// Stand-in for the Microsoft.Xaml.Behaviors library: InvokeCommandAction, the action of an
// EventTrigger that runs a bound command.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs Command when its trigger fires.
    /// </summary>
    public class InvokeCommandAction : Animatable
    {
        /// <summary>
        /// The command to run.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the command to run.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Invoke()
        {
            if (Command is not null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
