/*
 * Holds the four parts of a window layout, each a view model that the view binds to and that may
 * be null.
 */
namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Content for the main window's wireframe: a header, side, main and footer part.
    /// </summary>
    public class ApplicationWireframeContentViewModel : ViewModelBase
    {
        private ViewModelBase _headerContent;
        private ViewModelBase _sideContent;
        private ViewModelBase _mainContent;
        private ViewModelBase _footerContent;

        public ViewModelBase HeaderContent
        {
            get { return _headerContent; }
            // Every setter raises its change even when the value is the same, so bindings refresh
            // on each set.
            set { _headerContent = value; OnPropertyChanged("HeaderContent"); }
        }

        public ViewModelBase SideContent
        {
            get { return _sideContent; }
            set { _sideContent = value; OnPropertyChanged("SideContent"); }
        }

        public ViewModelBase MainContent
        {
            get { return _mainContent; }
            // Setting this directly skips the deactivation and activation that
            // ApplicationLayoutViewModel.SetApplicationContent performs.
            set { _mainContent = value; OnPropertyChanged("MainContent"); }
        }

        public ViewModelBase FooterContent
        {
            get { return _footerContent; }
            set { _footerContent = value; OnPropertyChanged("FooterContent"); }
        }
    }
}
