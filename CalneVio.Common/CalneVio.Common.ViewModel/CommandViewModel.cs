/*
 * Pairs a command with a label fixed at construction; DisplayName returns that label in place of
 * the base value.
 */
using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    /// <summary>A command with the name the UI shows for it.</summary>
    public class CommandViewModel : ViewModelBase
    {
        private readonly string _displayName;

        public CommandViewModel(string displayName, ICommand command)
        {
            _displayName = displayName;
            Command = command;
        }

        public override string DisplayName
        {
            get { return _displayName; }
        }

        public ICommand Command { get; private set; }
    }
}
