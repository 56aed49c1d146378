/*
 * Wraps a delegate as a WPF ICommand, with an optional predicate deciding whether it may run.
 */
using System;
using System.Windows.Input;

namespace Bootstrapper
{
    public class CommandBase : ICommand
    {
        private readonly Action<object> _action;
        private Predicate<object> _canExecute;

        public CommandBase(Action<object> action)
            : this(action, null)
        {
        }

        public CommandBase(Action<object> action, Predicate<object> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            if (_canExecute != null)
                return _canExecute(parameter);
            else
                return true;
        }

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on its own events rather than on calls from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
