using System.Collections.ObjectModel;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A wizard shown in the main window in place of its content: the flow of its pages and its own dialogs.
    /// </summary>
    public class ShellEmbeddedWizardViewModel : ApplicationWireframeContentViewModel
    {
        private ObservableCollection<EmbeddedContentViewModel> _dialogCollection;

        public ShellEmbeddedWizardViewModel()
        {
            NavigationFlowControl = new NavigationFlowControlViewModel();
            MainContent = NavigationFlowControl;
        }

        public NavigationFlowControlViewModel NavigationFlowControl { get; private set; }

        public ObservableCollection<EmbeddedContentViewModel> DialogCollection
        {
            get { return _dialogCollection; }
            set { _dialogCollection = value; OnPropertyChanged("DialogCollection"); }
        }
    }
}
