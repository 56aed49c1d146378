/*
 * Drives a login against the identity service and tracks its progress in State for a bound view.
 * The constructor only resolves the service and wires the commands. Login starts through Reset or
 * RetryLogin, which log out, cancel any session, raise StateReset and call LoginGalraTro; that
 * method attaches HandlePrincipalChanged and creates a login session on a background task. It then
 * announces BBIDLoginSession on the dispatcher so the view can navigate. The view reports page
 * loads through UrlLoadedCommand and the returned response through ProcessLoginResponseCommand.
 * Once the service reports a non-null principal, HandlePrincipalChanged sets State to Complete and
 * raises OnLoginComplete.
 */
using Unity;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services;
using CalneVio.Services.GalraTro;
using CalneVio.Services.Configuration;
using Torrora.Common.Utilities.Events;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Torrora.Common.Utilities;

namespace CalneVio.Shell.ViewModel
{
    public class GalraTroLoginViewModel : ApplicationContentViewModel
    {
        /// <summary>
        /// Handles all session information with BBID service
        /// </summary>
        private GalraTroService _bbidService;

        /// <summary>
        /// True only while HandlePrincipalChanged is attached to the service event: set in
        /// LoginGalraTro and cleared by HandlePrincipalChanged or Cleanup, whichever detaches it
        /// first, so the other skips the removal.
        /// </summary>
        private bool _isSubscribedForBbidUpdates;

        private ConfigurationManager ConfigManager { get; set; }

        private ConfigurationSetting DesktopNameSetting { get; set; }

        public IGalraTroLoginSession BBIDLoginSession { get; private set; }

        public IGalraTroPrincipal BBIDPrincipal { get; private set; }


        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Called from other places.")]
        internal GalraTroLoginViewModel()
        {
            // Each command passes its parameter straight to the matching public method, so the
            // view can trigger the same logic by binding or by calling Execute.
            UrlLoadedCommand = new CommandBase(p =>
            {
                this.UrlLoaded(p);
            });

            ProcessLoginResponseCommand = new CommandBase(p =>
            {
                this.ProcessLoginResponse(p);
            });

            BbIdRetryLoginCommand = new CommandBase((p) => RetryLogin());

            // State starts at Connecting. If Resolve throws, the constructor returns here with
            // _bbidService still null, and LoginGalraTro later turns that into ErrorInternal.
            State = LoginState.Connecting;
            try
            {
                var bbidServiceObject = DesktopApplication.Resolver.Resolve<IGalraTroService>();
                // The as cast gives null when the resolved object is not a GalraTroService, which
                // the check below reports as ErrorInternal.
                _bbidService = bbidServiceObject as GalraTroService;
            }
            catch (Exception)
            {
                LogService.Logger.ErrorFormat("[GalraTroLoginViewModel] Error resolving bbid service");
                return;
            }

            if (_bbidService == null)
            {
                LogService.Logger.ErrorFormat("BBID service not found");
                State = LoginState.ErrorInternal;
            }
        }

        public void Reset()
        {
            // Order matters: Logout acts only while State is still Complete, and LoginGalraTro
            // resets State to Connecting. Calling them the other way round would skip the logout.
            Logout();
            Cleanup();
            LoginGalraTro();
        }

        /// <summary>
        /// Logout of the current principal
        /// </summary>
        public void Logout()
        {
            // Complete is only set by HandlePrincipalChanged, which is attached to the service, so
            // _bbidService is non-null here. Only GalraTroException is caught; other exceptions
            // reach the caller.
            if (State == LoginState.Complete)
            {
                try
                {
                    _bbidService.LogoutCurrentPrincipal();
                }
                catch (GalraTroException e)
                {
                    LogService.Logger.Error(
                        "Exception wccured while attempting to log out wizard principal.",
                        e);
                }
            }
        }

        private void HandlePrincipalChanged(object sender, EventArgs e)
        {
            // Null-principal notifications leave the handler attached, so the login still
            // completes on a later non-null principal.
            if (_bbidService.CurrentPrincipal == null)
            {
                // ignore these notifications for now - nobody cares
                return;
            }

            // The handler detaches on the first real principal, so later principal changes do not
            // raise OnLoginComplete again.
            if (_isSubscribedForBbidUpdates)
            {
                _isSubscribedForBbidUpdates = false;
                _bbidService.OnCurrentPrincipalChanged -= HandlePrincipalChanged;
            }

            BBIDPrincipal = _bbidService.CurrentPrincipal;
            OnPropertyChanged("BBIDPrincipal");
            State = LoginState.Complete;
            Eventer.Raise(this, OnLoginComplete);
        }

        public void Cleanup()
        {
            // A failed cancel is logged and ignored, and the session is cleared anyway. No
            // property change is raised for it, so the view learns of the reset through
            // StateReset.
            if (BBIDLoginSession != null)
            {
                try
                {
                    _bbidService.CancelLoginSession(BBIDLoginSession);
                }
                catch (Exception e)
                {
                    LogService.Logger.InfoFormat("CancelLoginSession failed.  Error: {0}", e.ToString());
                }
                BBIDLoginSession = null;
            }

            // The handler is copied to a local first, so a concurrent unsubscribe between the null
            // check and the call cannot leave a null delegate being invoked.
            var stateReset = StateReset;
            if (stateReset != null)
            {
                stateReset(this, null);
            }

            if (_isSubscribedForBbidUpdates)
            {
                _isSubscribedForBbidUpdates = false;
                _bbidService.OnCurrentPrincipalChanged -= HandlePrincipalChanged;
            }
        }

        private void LoginGalraTro()
        {
            LogService.Logger.InfoFormat("Gallavia id login started");
            State = LoginState.Connecting;
            if (_bbidService == null)
            {
                LogService.Logger.ErrorFormat("BBID service not found");
                State = LoginState.ErrorInternal;
                return;
            }

            // The handler is attached before any session exists, so it is in place before
            // ProcessLoginResponse can verify one.
            _isSubscribedForBbidUpdates = true;
            _bbidService.OnCurrentPrincipalChanged += HandlePrincipalChanged;

            // fire this off in the background on a new thread:
            Task.Factory.StartNew(delegate
            {
                LogService.Logger.InfoFormat("Gallavia id login started (actual task)");
                try
                {
                    bool loginSessionExists = false;
                    try
                    {
                        // Runs on a pool thread. BBIDLoginSession is assigned here, but its change
                        // notification is sent through the dispatcher below.
                        BBIDLoginSession = _bbidService.CreateLoginSession();
                    }
                    catch (GalraTroException be)
                    {
                        // CannotCreateSession is treated as an existing login. The current
                        // principal is logged out and creation is tried once more at the flag
                        // check below. If that second attempt throws, the outer catch sets
                        // ErrorInternal; any other GalraTroException is rethrown to the same
                        // catch.
                        if (be.Error == GalraTroError.CannotCreateSession)
                        {
                            LogService.Logger.InfoFormat("Current login detected. Force logout.");
                            try
                            {
                                _bbidService.LogoutCurrentPrincipal();
                            }
                            catch (GalraTroException e)
                            {
                                LogService.Logger.Error(
                                    "Exception wccured while attempting to log out wizard principal.",
                                    e);
                            }
                            loginSessionExists = true;
                        }
                        else
                        {
                            LogService.Logger.Error("CreateLoginSession failed with bbid exception.", be);
                            throw;
                        }
                    }
                    if (_bbidService != null)
                    {
                        if (loginSessionExists)
                        {
                            BBIDLoginSession = _bbidService.CreateLoginSession();
                        }
                    }
                    // Reached only when a session was created. The notification is marshalled
                    // through the dispatcher, and the view starts navigating when it sees this
                    // property change.
                    DispatcherActionBeginInvoke(() => OnPropertyChanged("BBIDLoginSession"));
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("CreateLoginSession failed", e);
                    // This State change is made on the background thread, not through the
                    // dispatcher.
                    State = LoginState.ErrorInternal;
                }

            }
            );            
        }

        public event EventHandler StateReset;


        public LoginState State
        {
            get { return _state; }
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            private set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public ICommand UrlLoadedCommand { get; private set; }

        /// <summary>
        /// Handles the result from the Url Load/Redirect/etc
        /// </summary>
        /// <param name="success">Navigation success state.</param>
        public void UrlLoaded(object success)
        {
            // The parameter must be a boxed bool, or the cast throws. A false load always gives
            // ErrorConnecting. A true load moves only Connecting to Connected; later loads leave
            // Connected, Complete or an error state as they are.
            var loadSuccessful = (bool)success;
            if (!loadSuccessful)
            {
                State = LoginState.ErrorConnecting;
                return;
            }

            if (State == LoginState.Connecting)
            {
                State = LoginState.Connected;
            }
        }

        public ICommand ProcessLoginResponseCommand { get; private set; }

        public void ProcessLoginResponse(object oresponse)
        {
            // Success does not change State here. Verification makes the service raise its
            // principal event, and HandlePrincipalChanged then sets Complete.
            if (State == LoginState.Complete)
            {
                // already logged in 
                return;
            }
            
            string response = oresponse as string;
            // A null or non-string response is ignored and leaves State unchanged.
            if (response == null)
            {
                return;
            }
            try
            {                
                // This will confirm login and will fire an OnCurrentPrincipalChanged event
                _bbidService.VerifyLoginSession(BBIDLoginSession, response);
            }
            catch (GalraTroException e)
            {
                LogService.Logger.ErrorFormat("VerifyLoginSession failed. Error: {0}", e);
                // error logging in
                State = LoginState.ErrorInternal;
                // Every GalraTroException sets ErrorInternal. Only LoginFailed additionally raises
                // OnLoginFailed.
                if (e.Error == GalraTroError.LoginFailed)
                {
                    Eventer.Raise(this, OnLoginFailed);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("VerifyLoginSession failed. Error: {0}", e);
                // error logging in
                State = LoginState.ErrorInternal;
            }
        }
        
        public enum LoginState
        {
            Connecting,
            Connected,
            Complete,
            ErrorLogin,
            ErrorInternal,
            ErrorConnecting,
        };
        private LoginState _state;
        /// <summary>
        /// These are public delegate fields rather than events. OnLoginComplete is raised from
        /// HandlePrincipalChanged and OnLoginFailed from ProcessLoginResponse.
        /// </summary>
        public EventHandler OnLoginComplete;
        public EventHandler OnLoginFailed;

        public CommandBase BbIdRetryLoginCommand { get; private set; }

        public void RetryLogin()
        {
            // Equivalent to Reset, and bound through BbIdRetryLoginCommand.
            Reset();
        }
    }
}
