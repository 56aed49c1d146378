using System.Collections.Generic;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The main window's model: the application's wireframe, over which content such as a wizard can be pushed.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly Stack<ApplicationWireframeContentViewModel> _pushed = new Stack<ApplicationWireframeContentViewModel>();
        private ApplicationWireframeContentViewModel _mainContent;

        /// <summary>The application's own wireframe, shown when nothing is pushed over it.</summary>
        public ApplicationWireframeContentViewModel MainContent
        {
            get { return _mainContent; }
            set
            {
                _mainContent = value;
                OnPropertyChanged("MainContent");
                OnPropertyChanged("CurrentContent");
            }
        }

        /// <summary>What the window shows: the last pushed content, or the main content.</summary>
        public ApplicationWireframeContentViewModel CurrentContent
        {
            get { return _pushed.Count > 0 ? _pushed.Peek() : _mainContent; }
        }

        public void PushMainWireframeContent(ApplicationWireframeContentViewModel content)
        {
            _pushed.Push(content);
            OnPropertyChanged("CurrentContent");
        }

        /// <summary>Removes the content, wherever it stands in the pushed ones.</summary>
        public void PopMainWireframeContent(ApplicationWireframeContentViewModel content)
        {
            List<ApplicationWireframeContentViewModel> remaining = new List<ApplicationWireframeContentViewModel>(_pushed);
            if (remaining.Remove(content))
            {
                _pushed.Clear();
                for (int i = remaining.Count - 1; i >= 0; i--)
                {
                    _pushed.Push(remaining[i]);
                }
                OnPropertyChanged("CurrentContent");
            }
        }
    }
}
