/*
 * Mirrors the signed-in principal of the GalraTro service for the views and offers login and
 * logout commands. At construction it reads the current principal. On any launch after the first,
 * it compares that principal with the one saved in the user configuration, to tell the user about
 * a sign-out that happened while the application was closed; the first launch only clears the
 * registry flag. After that check, and on every principal change, the principal's email and hash
 * are saved so the next start compares against the latest value.
 */
using Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.GalraTro;
using CalneVio.Services.Configuration;
using CalneVio.Shell.Resources;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Native;
using System;
using System.Windows;
using System.Windows.Input;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Exposes status information for a BBID session
    /// </summary>
    internal class GalraTroStatusViewModel : ViewModelBase
    {
        #region Private Member Variables

        private IGalraTroPrincipal _currentPrincipal;
        /// <summary>
        /// True only while LogoutBbid runs, so a principal change caused by the user's own logout
        /// does not show the automatic sign-out notice.
        /// </summary>
        private bool _inLogoutRequest;

        /// <summary>
        /// Stays null if resolving fails or the resolved service is not a GalraTroService; both
        /// commands then log and return.
        /// </summary>
        private readonly GalraTroService _bbidService;

        #endregion

        #region Public Commands

        /// <summary>
        /// Login to BBID command
        /// </summary>
        public ICommand LoginBbidCommand { get; private set; }

        /// <summary>
        /// Logout of BBID command
        /// </summary>
        public ICommand LogoutBbidCommand { get; private set; }

        #endregion

        #region Public Accessors

        /// <summary>
        /// Text shown in the Views
        /// </summary>
        public string BBIDNameToDisplay
        {
            get
            {
                // Prefers the full name and falls back to the email address when the name is empty
                // or whitespace; null when nobody is signed in.
                var principal = CurrentPrincipal;
                if (principal == null) return null;

                if (!string.IsNullOrWhiteSpace(principal.FullName))
                {
                    return principal.FullName;
                }

                return principal.EmailAddress;
            }
        }

        /// <summary>
        /// The Current Identity of the Desktop application. This can either be an instance
        /// of IGalraTroPrincipal or null if there is no current session available.
        /// </summary>
        public IGalraTroPrincipal CurrentPrincipal
        {
            get { return _currentPrincipal; }
            private set
            {
                // Both notifications are raised because the display name is derived from the
                // principal.
                _currentPrincipal = value;
                OnPropertyChanged("CurrentPrincipal");
                OnPropertyChanged("BBIDNameToDisplay");
            }
        }

        #endregion

        #region Constructor

        public GalraTroStatusViewModel()
        {
            LoginBbidCommand = new CommandBase(p => LoginBbid());
            LogoutBbidCommand = new CommandBase(p => LogoutBbid());

            try
            {
                var bbidSvc = DesktopApplication.Resolver.Resolve<IGalraTroService>();

                // A service of another type gives null here, so the next line throws; the catch
                // below logs it, and the null check after it returns before subscribing.
                _bbidService = bbidSvc as GalraTroService;
                CurrentPrincipal = _bbidService.CurrentPrincipal;

                //check for first launch
                var firstLaunchRegEntry = new RegistryEntry("Software\\Research In Motion\\GallaVia 10 Desktop\\",
                    "FirstLaunch", "True", "FirstLaunch",
                    Microsoft.Win32.Registry.CurrentUser);
                // Convert.ToBoolean accepts "True" or "False" in any letter case and gives false
                // for null; the result decides whether the last-principal check runs.
                bool isFirstLaunch = Convert.ToBoolean(firstLaunchRegEntry.GetValue<string>());

                if (isFirstLaunch == false)
                {
                    var config = DesktopApplication.Resolver.Resolve<ConfigurationService>().ConfigurationManager;
                    var section = config.LoadOrCreateConfigurationSection(config.UserConfiguration, "ApplicationOptions");

                    ConfigurationSetting previousBBIDPrincipalEcoIdHash =
                        config.LoadOrCreateConfigurationSetting<string>(section, "LastBbidPrincipal_EcoId", string.Empty);

                    ConfigurationSetting previousBBIDPrincipalEmail =
                        config.LoadOrCreateConfigurationSetting<string>(section, "LastBbidPrincipal_Email", string.Empty);

                    string lastPrincipalEcoIdHash = previousBBIDPrincipalEcoIdHash.GetValue<string>();
                    string lastPrincipal_email = previousBBIDPrincipalEmail.GetValue<string>();

                    // Nobody is signed in now but someone was last time, so the session ended
                    // while the application was closed. The second branch names both emails when a
                    // different account is signed in. The same account, or no saved hash, shows
                    // nothing. Each notice is queued rather than shown during construction.
                    if (CurrentPrincipal == null && !string.IsNullOrWhiteSpace(lastPrincipalEcoIdHash))
                    {
                        //Desktop UI will always have a dispatcher
                        Application.Current.Dispatcher.BeginInvoke(new Action(RaiseAutoDisconnectNotification));
                    }
                    else if (CurrentPrincipal != null && !string.IsNullOrWhiteSpace(lastPrincipalEcoIdHash)
                        && CurrentPrincipal.EcoIdHash != lastPrincipalEcoIdHash)
                    {
                        //Desktop UI will always have a dispatcher
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() => RaiseAutoDisconnectNotification(CurrentPrincipal.EmailAddress,
                                lastPrincipal_email)));
                    }
                }
                else
                {
                    // The next starts compare the principal with the last one.
                    firstLaunchRegEntry.SetValue("False");
                    firstLaunchRegEntry.Save();
                }

                // Runs on first and later launches alike, overwriting the saved values with the
                // startup principal after the comparison above has read them.
                SaveLastPrincipalSetting();
            }
            catch (Exception ex)
            {
                // the service may have resolved; only the last principal's check failed
                LogService.Logger.Error("[GalraTroStatusViewModel] Error resolving bbid service or checking the last principal", ex);
            }

            if (_bbidService == null)
            {
                LogService.Logger.ErrorFormat("[GalraTroStatusViewModel] Unable to resolve bbid service");
                return;
            }

            // Subscribed only when the service is available; without it CurrentPrincipal keeps its
            // startup value.
            _bbidService.OnCurrentPrincipalChanged += HandleCurrentPrincipalChanged;
        }

        #endregion

        #region Private Methods

        private static void RaiseAutoDisconnectNotification()
        {
            // This can be invoked on a thread that is not a UI thread. e.g. if the BBID session expired.
            // Desktop UI will always have a dispatcher
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageDialogBox.ShowMessage(
                Language.BbidAutoSignOut_Title, Language.BbidAutoSignOut_Title,
                Language.BbidAutoSignOut_Body, MessageBoxImage.Information, MessageBoxButton.OK)));
        }

        private static void RaiseAutoDisconnectNotification(string newEmail, string oldEmail)
        {
            // Desktop UI will always have a dispatcher
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageDialogBox.ShowMessage(
                Language.BbidAutoSignOut_Title, Language.BbidAutoSignOut_Title,
                string.Format(Language.BbidAutoSignOut_Body_NewSignedIn, oldEmail, newEmail),
                MessageBoxImage.Information, MessageBoxButton.OK)));
        }

        /// <summary>
        /// Writes empty strings when nobody is signed in, which the startup check treats as no
        /// previous principal.
        /// </summary>
        private void SaveLastPrincipalSetting()
        {
            var config = DesktopApplication.Resolver.Resolve<ConfigurationService>().ConfigurationManager;
            var section = config.LoadOrCreateConfigurationSection(config.UserConfiguration, "ApplicationOptions");

            ConfigurationSetting previousBBIDPrincipalEcoIdHash =
                config.LoadOrCreateConfigurationSetting(section, "LastBbidPrincipal_EcoId", string.Empty);
            ConfigurationSetting previousBBIDPrincipalEmail =
                config.LoadOrCreateConfigurationSetting(section, "LastBbidPrincipal_Email", string.Empty);

            previousBBIDPrincipalEmail.SetValue(CurrentPrincipal == null ? "" : CurrentPrincipal.EmailAddress);
            previousBBIDPrincipalEcoIdHash.SetValue(CurrentPrincipal == null ? "" : CurrentPrincipal.EcoIdHash);
        }

        #endregion

        #region Private Event Handlers

        private void HandleCurrentPrincipalChanged(object sender, EventArgs e)
        {
            CurrentPrincipal = _bbidService.CurrentPrincipal;

            // The notice appears only when the principal became null outside LogoutBbid and the
            // service does not report the user as the cause of the last logout.
            if (CurrentPrincipal == null && !_inLogoutRequest && _bbidService.LastLogoutReason != BBIDLogoutReason.USER_REQUESTED)
            {
                RaiseAutoDisconnectNotification();
            }

            // Saved on every change, including logout, so the next startup compares against the
            // latest state.
            SaveLastPrincipalSetting();
        }

        #endregion

        #region Public Methods

        public void LoginBbid()
        {
            if (_bbidService == null)
            {
                LogService.Logger.ErrorFormat("[LoginBbid] Unable to resolve bbid service");
                return;
            }

            // Close the login prompt once the login wizard has finished.
            var mainWindowVM = DesktopApplication.Resolver.Resolve<MainWindowViewModel>();
            GalraTroLoginWizardViewModel loginContentViewModel = new GalraTroLoginWizardViewModel();
            // The wizard removes itself from the main window once it raises OnFinished; the push
            // below shows it.
            loginContentViewModel.OnFinished += (sender, args) =>
            {
                mainWindowVM.PopMainWireframeContent(loginContentViewModel);
            };
            mainWindowVM.PushMainWireframeContent(loginContentViewModel);
        }

        public void LogoutBbid()
        {
            // Set before the try so the finally clears it on every path, including the early
            // return when the service is missing.
            _inLogoutRequest = true;
            try
            {
                if (_bbidService == null)
                {
                    LogService.Logger.ErrorFormat("[LogoutBbid] Unable to resolve bbid service");
                    return;
                }

                try
                {
                    // Only GalraTroException is caught and logged here; other exceptions propagate
                    // to the command's caller after the flag is cleared.
                    _bbidService.LogoutCurrentPrincipal();
                }
                catch (GalraTroException exception)
                {
                    LogService.Logger.Error("Exception occured while attempting to log out principal.", exception);
                }
            }
            finally
            {
                _inLogoutRequest = false;
            }
        }

        #endregion
    }
}
