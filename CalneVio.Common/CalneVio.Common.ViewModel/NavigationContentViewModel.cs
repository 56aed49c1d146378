using System;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A page of a wizard: its side and main content, what the user may do on it (forward, back, cancel),
    /// whether the flow skips it, and the handlers that may redirect the flow when it is entered or left forward.
    /// </summary>
    public class NavigationContentViewModel : ViewModelBase
    {
        /// <summary>How the page is counted in "step X of Y".</summary>
        public enum NumberingMode
        {
            /// <summary>Counted in sequence.</summary>
            Default,
            /// <summary>Not counted.</summary>
            Custom,
            /// <summary>Counting starts again at this page.</summary>
            CustomStart,
            /// <summary>This page is the last that is counted.</summary>
            CustomTotal
        }

        private bool _canNavigateForward = true;
        private bool _canNavigateBackward = true;
        private bool _canCancel;
        private bool _canFinish;
        private string _pageNumberText;
        private Func<NavigationContentViewModel> _navigateOntoHandler;
        private Func<NavigationContentViewModel> _navigateForwardHandler;

        public NavigationContentViewModel(ViewModelBase sideContent, ViewModelBase mainContent)
        {
            SideContent = sideContent;
            MainContent = mainContent;
            IsManualForwardNavigationAllowed = true;
            CancelText = Language.Cancel;
        }

        public ViewModelBase SideContent { get; private set; }
        public ViewModelBase MainContent { get; private set; }

        /// <summary>Raised when the flow shows this page.</summary>
        public EventHandler OnNavigatedOnto;

        /// <summary>Raised when the flow leaves this page.</summary>
        public EventHandler OnNavigatedAway;

        /// <summary>Raised when the user cancels on this page.</summary>
        public event EventHandler OnCancelled;

        public bool CanNavigateForward
        {
            get { return _canNavigateForward; }
            set { _canNavigateForward = value; OnPropertyChanged("CanNavigateForward"); }
        }

        public bool CanNavigateBackward
        {
            get { return _canNavigateBackward; }
            set { _canNavigateBackward = value; OnPropertyChanged("CanNavigateBackward"); }
        }

        /// <summary>The page may end the flow (a Finish button).</summary>
        public bool CanFinish
        {
            get { return _canFinish; }
            set { _canFinish = value; OnPropertyChanged("CanFinish"); }
        }

        public bool CanCancel
        {
            get { return _canCancel; }
            set { _canCancel = value; OnPropertyChanged("CanCancel"); }
        }

        /// <summary>False when only the program moves on from this page (no Next button).</summary>
        public bool IsManualForwardNavigationAllowed { get; set; }

        /// <summary>The flow passes over this page going forward.</summary>
        public bool ShouldSkipForward { get; set; }

        /// <summary>The flow passes over this page going back.</summary>
        public bool ShouldSkipBackward { get; set; }

        public string CancelText { get; set; }

        public NumberingMode PageNumberingMode { get; set; }

        public string PageNumberText
        {
            get { return _pageNumberText; }
            internal set { _pageNumberText = value; OnPropertyChanged("PageNumberText"); }
        }

        /// <summary>Called when the flow is about to show this page; a page it returns is shown instead.</summary>
        public void SetNavigateOntoHandler(Func<NavigationContentViewModel> handler)
        {
            _navigateOntoHandler = handler;
        }

        /// <summary>Called when the flow moves forward from this page; a page it returns is the next one.</summary>
        public void SetNavigateForwardHandler(Func<NavigationContentViewModel> handler)
        {
            _navigateForwardHandler = handler;
        }

        internal NavigationContentViewModel NavigateOnto()
        {
            return _navigateOntoHandler == null ? null : _navigateOntoHandler();
        }

        internal NavigationContentViewModel NavigateForward()
        {
            return _navigateForwardHandler == null ? null : _navigateForwardHandler();
        }

        internal void RaiseNavigatedOnto()
        {
            EventHandler handler = OnNavigatedOnto;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void RaiseNavigatedAway()
        {
            EventHandler handler = OnNavigatedAway;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void RaiseCancelled()
        {
            EventHandler handler = OnCancelled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
