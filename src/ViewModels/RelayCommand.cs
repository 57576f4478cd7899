/*
 * ICommand that wraps an action to run and an optional predicate that decides whether it can run;
 * the dialog view models build these on demand. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries commands on its own timing, and
 * RaiseCanExecuteChanged asks it to re-query all of them.
 */
using System;
using System.Windows.Input;

namespace SoldaNex.ViewModels
{
    public class RelayCommand : ICommand
    {

        readonly Action<object?> _execute;
        Func<object?, bool>? _canExecute = null;


        public RelayCommand(Action<object?> action, Func<object?, bool> canExecute)
        {
            _execute = action;
            _canExecute = canExecute;

        }

        public RelayCommand(Action<object?> execute)
        {
            _execute = execute;
            _canExecute = null;
        }

        ~RelayCommand()
        {
            _canExecute = null;
        }


        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Without a predicate the command can always execute; with one, the predicate receives the
        /// parameter as given, null included.
        /// </summary>
        public bool CanExecute(object? parameter)
        {
            if (_canExecute == null)
            {
                return true;
            }
            else
            {
                if (parameter == null && typeof(object).IsValueType)
                {
                    return _canExecute(null);
                }
                else
                {
                    return _canExecute(parameter);
                }
            }
        }
        /// <summary>
        /// Runs the action without checking CanExecute, so callers that invoke it directly skip the
        /// predicate.
        /// </summary>
        public void Execute(object? parameter)
        {
            _execute(parameter);
        }
    }
}
