using System.Collections.ObjectModel;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The main window's own wireframe: the current content, the tips, and the dialogs shown above it.
    /// </summary>
    public class MainWireframeContentViewModel : ApplicationWireframeContentViewModel
    {
        private ApplicationWireframeContentViewModel _applicationWireframeContent;
        private ObservableCollection<EmbeddedContentViewModel> _dialogCollection;

        public MainWireframeContentViewModel()
        {
            TipCollection = new TipCollectionViewModel();
        }

        public TipCollectionViewModel TipCollection { get; private set; }

        /// <summary>The content the wireframe shows in its main part.</summary>
        public ApplicationWireframeContentViewModel ApplicationWireframeContent
        {
            get { return _applicationWireframeContent; }
            set
            {
                _applicationWireframeContent = value;
                OnPropertyChanged("ApplicationWireframeContent");
            }
        }

        public ObservableCollection<EmbeddedContentViewModel> DialogCollection
        {
            get { return _dialogCollection; }
            set
            {
                _dialogCollection = value;
                OnPropertyChanged("DialogCollection");
            }
        }
    }
}
