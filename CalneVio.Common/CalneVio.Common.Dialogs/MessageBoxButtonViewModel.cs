using System.Windows.Input;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
    /// <summary>A button of an embedded message box: its text, the answer it gives, and whether it can be pressed.</summary>
    public class MessageBoxButtonViewModel<T> : ViewModelBase where T : struct
    {
        private bool _isEnabled = true;

        public MessageBoxButtonViewModel(string text, T result, DesktopEmbeddedResultViewModelBase<T> owner)
        {
            Text = text;
            Result = result;
            Command = new CommandBase(p => owner.Complete(result), p => IsEnabled);
        }

        public string Text { get; private set; }
        public T Result { get; private set; }
        public ICommand Command { get; private set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
    }
}
