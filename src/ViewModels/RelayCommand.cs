using System;
using System.Windows.Input;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// ICommand that wraps a delegate, with an optional predicate for CanExecute.
    /// </summary>
    public class RelayCommand : ICommand
    {

        readonly Action<object?> _execute;
        Func<object?, bool>? _func = null;


        public RelayCommand(Action<object?> action, Func<object?, bool> canExecute)
        {
            _execute = action;
            _func = canExecute;

        }

        public RelayCommand(Action<object?> execute)
        {
            _execute = execute;
            _func = null;
        }

        ~RelayCommand()
        {
            _func = null;
        }


        public event EventHandler? CanExecuteChanged
        {
            // CanExecuteChanged is forwarded to CommandManager.RequerySuggested, which WPF raises
            // on input and focus changes. RaiseCanExecuteChanged therefore requeries every
            // command, not only this one.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
        public bool CanExecute(object? parameter)
        {
            // Without a predicate the command can always run.
            if (_func == null)
            {
                return true;
            }
            else
            {
                // typeof(object).IsValueType is always false, so both branches pass the parameter
                // unchanged.
                if (parameter == null && typeof(object).IsValueType)
                {
                    return _func(null);
                }
                else
                {
                    return _func(parameter);
                }
            }
        }
        public void Execute(object? parameter)
        {
            _execute(parameter);
        }
    }
}
