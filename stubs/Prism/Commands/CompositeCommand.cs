// Stand-in for Prism 4's commands (Microsoft.Practices.Prism.Commands); see stubs/Prism in the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>A command that executes every command registered with it; it can execute when they all can and there is one.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get { lock (_commands) { return _commands.ToList(); } }
        }

        /// <summary>
        /// Registering the same command twice adds it twice here, so it executes twice; Prism's
        /// CompositeCommand throws for a duplicate or for the composite itself.
        /// </summary>
        public virtual void RegisterCommand(ICommand command)
        {
            lock (_commands)
            {
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnRegisteredCommandCanExecuteChanged(this, EventArgs.Empty);
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands)
            {
                removed = _commands.Remove(command);
            }
            if (removed)
            {
                command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
                OnRegisteredCommandCanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            IList<ICommand> commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
            {
                command.Execute(parameter);
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
