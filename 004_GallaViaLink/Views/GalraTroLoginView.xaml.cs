using System.Windows;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using CalneVio.Shell.ViewModel;
using System.Windows.Forms;
using Torrora.Common.Utilities.Net;
using System.Text;
using CalneVio.Common.Controls;
using CalneVio.Common.ViewModel;
using CalneVio.Services.GalraTro;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for GalraTroLoginView.xaml
    /// </summary>
    public partial class GalraTroLoginView
    {
        private GalraTroLoginViewModel _viewModel;

        /// <summary>
        /// Serialises starting and stopping the browser session between DataContext changes and
        /// view model property changes.
        /// </summary>
        private object _browserSessionLock;
        /// <summary>
        /// Keeps Navigate from running twice for one session; StopBrowserSession clears it.
        /// </summary>
        private bool _browserSessionStarted;

        AsyncPluggableProtocol.RegisteredProtocol _registeredProtocol;

        public GalraTroLoginView()
        {
            InitializeComponent();

            _browserSessionLock = new object();

            // On each DataContext change, the old session stops and the handlers move to the new
            // view model. A session starts at once if the new view model already has a login
            // session.
            DataContextChanged += delegate
            {
                lock (_browserSessionLock)
                {
                    // always stop any active session if we're about to cross some kind of threshold
                    // where the old session will no longer be useful (i.e. losing the view).
                    StopBrowserSession();
                    if (_viewModel != null)
                    {
                        // [This is a bit like a Destructor over again due to WPF Databinding]
                        _viewModel.StateReset -= OnStateReset;
                        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                    }
                    // [This is a bit like a Constructor over again due to WPF Databinding]
                    if (DataContext != null)
                    {
                        _viewModel = DataContext as GalraTroLoginViewModel;
                        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                        _viewModel.StateReset += OnStateReset;
                        if (_viewModel.BBIDLoginSession != null)
                        {
                            
                            StartBrowserSession();
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Perform resets as requested by the view model.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">EventArgs.</param>
        private void OnStateReset(object sender, EventArgs e)
        {
            StopBrowserSession();
        }


        /// <summary>
        /// Handler for when the ViewModel for this view has changed.
        /// </summary>
        /// <param name="sender">Event sender (an instance of GalraTroLoginViewModel.</param>
        /// <param name="e">EventArgs.</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only BBIDLoginSession matters here: a new session starts the browser, and null stops
            // it.
            if (e.PropertyName == "BBIDLoginSession")
            {
                lock (_browserSessionLock)
                {
                    if (_viewModel.BBIDLoginSession != null)
                    {
                        StartBrowserSession();
                    }
                    else
                    {
                        StopBrowserSession();
                    }
                }
            }
        }
        /// <summary>
        /// Receives navigations to a registered non-http return scheme; URLs not starting with
        /// ReturnUrl are ignored. A login type other than OAuth is only logged, and the URL is
        /// still processed.
        /// </summary>
        private void handleProtocolUrl(string url)
        {
            if (!url.StartsWith(_viewModel.BBIDLoginSession.ReturnUrl))
            {
                return;
            }

            if (_viewModel.BBIDLoginSession.LoginType != BbidLoginType.LT_OAUTH)
            {
                LogService.Logger.ErrorFormat("Unexpected path for login type: {0}.  Url: {1}", _viewModel.BBIDLoginSession.LoginType.ToString(), url);
            }
            _formBrowser.Stop();
            _viewModel.ProcessLoginResponseCommand.Execute(url);
        }

        /// <summary>
        /// Starting navigating to the configured login URL.
        /// </summary>
        private void StartBrowserSession()
        {
            // Register for this protocol
            var uri = new Uri(_viewModel.BBIDLoginSession.ReturnUrl);
            // http and https return URLs are caught in BeforeNavigate2. Other schemes need this
            // handler so the redirect reaches handleProtocolUrl.
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                _registeredProtocol = AsyncPluggableProtocol.ProtocolFactory.Register(uri.Scheme, handleProtocolUrl);
            }

            if (!_browserSessionStarted)
            {
                _formBrowser.Navigate(
                    _viewModel.BBIDLoginSession.LoginUrl,
                    string.Empty,
                    Encoding.UTF8.GetBytes(_viewModel.BBIDLoginSession.LoginPostData),
                    _viewModel.BBIDLoginSession.LoginHeader);
                _browserSessionStarted = true;
            }
        }

        /// <summary>
        /// Stop navigation in the browser.
        /// </summary>
        private void StopBrowserSession()
        {
            // Calling this again does nothing, because each step checks its own field first.
            if (_registeredProtocol != null)
            {
                AsyncPluggableProtocol.ProtocolFactory.Unregister(_registeredProtocol);
                _registeredProtocol = null;
            }

            if (_browserSessionStarted)
            {
                _formBrowser.Stop();
                _browserSessionStarted = false;
            }
        }

        private void _formBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LogService.Logger.InfoFormat("Document Completed");
            _viewModel.UrlLoadedCommand.Execute(true);
        }

        /// <summary>
        /// Navigation to the return URL is cancelled and its POST data goes to the view model
        /// instead; other URLs load normally.
        /// </summary>
        private void _formBrowser_BeforeNavigate2(object sender, ExtendedWebBrowser.BeforeNavigate2EventArgs e)
        {
            if (_viewModel.BBIDLoginSession == null)
            {
                return;
            }

            if (!e.Uri.ToString().StartsWith(_viewModel.BBIDLoginSession.ReturnUrl))
            {
                // all is well
                return;
            }

            e.Cancel = true;

            _viewModel.ProcessLoginResponseCommand.Execute(e.PostData);
        }

        /// <summary>
        /// A failed navigation is cancelled and reported as a failed load (false), the counterpart
        /// of DocumentCompleted's true.
        /// </summary>
        private void _formBrowser_NavigateError(object sender, ExtendedWebBrowser.WebBrowserNavigateErrorEventArgs e)
        {
            LogService.Logger.InfoFormat("_formBrowser_NavigateError");
            e.Cancel = true;
            _viewModel.UrlLoadedCommand.Execute(false);
        }
    }
}
