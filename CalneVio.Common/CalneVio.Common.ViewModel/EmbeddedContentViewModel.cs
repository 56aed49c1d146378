using CalneVio.Common.Dialogs;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// An embedded dialog as the window's dialog layer shows it; only the top-most one takes input.
    /// </summary>
    public class EmbeddedContentViewModel : ViewModelBase
    {
        private bool _isTopMost;

        public EmbeddedContentViewModel(DesktopEmbeddedViewModelBase content)
        {
            Content = content;
        }

        public DesktopEmbeddedViewModelBase Content { get; private set; }

        public bool IsTopMost
        {
            get { return _isTopMost; }
            set { _isTopMost = value; OnPropertyChanged("IsTopMost"); }
        }
    }
}
