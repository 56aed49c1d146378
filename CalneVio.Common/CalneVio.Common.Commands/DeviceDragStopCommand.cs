/*
 * Lets any part register a handler for the end of a content drag, and another part raise it. Both
 * go through one shared Prism CompositeCommand, which forwards Execute to every registered
 * command.
 */
using Microsoft.Practices.Prism.Commands;

namespace CalneVio.Common.Commands
{
    /// <summary>Executed when the user stops dragging content.</summary>
    public static class DeviceDragStopCommand
    {
        private static readonly CompositeCommand Command = new CompositeCommand();

        public static void RegisterCommand(System.Windows.Input.ICommand command)
        {
            Command.RegisterCommand(command);
        }

        public static void Execute(object parameter)
        {
            Command.Execute(parameter);
        }
    }
}
