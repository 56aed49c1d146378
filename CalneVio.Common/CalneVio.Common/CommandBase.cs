/*
 * Wraps a delegate and an optional enabled check as a WPF command.
 */
using System;
using System.Windows.Input;

namespace CalneVio.Common
{
    /// <summary>
    /// A command that runs an action, enabled by an optional predicate.
    /// </summary>
    public class CommandBase : ICommand
    {
        private readonly Action<object> _action;
        private readonly Predicate<object> _canExecute;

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
            // Without a predicate, the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Change notification comes from CommandManager.RequerySuggested, so WPF re-checks
        /// CanExecute when its command manager asks for it, not when the predicate's inputs change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Virtual so subclasses can add work around the action; the parameter is passed through
        /// unchanged.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
