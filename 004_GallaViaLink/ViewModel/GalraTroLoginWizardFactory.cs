using System.Collections.Generic;
using Unity;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.GalraTro;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Creates the new device setup wizard, which can be used during app initializastion or in typical navigation.
    /// </summary>
    /// <param name="sideContent">The view (VM) that should live on the side of the wizard.</param>
    /// <param name="navigationFlowControl">The navigation controller to use while setting everything up</param>
    /// <param name="isSubWizard">true if this wizard should show up later (as an overlay toast), or false if it should blocking at
    /// app initialization time.</param>
    internal class GalraTroLoginWizardFactory
    {
        /// <summary>
        /// Builds the login page followed by the peer device list, adds both to
        /// navigationFlowControl in that order and returns them. The device list starts skipped in
        /// both directions and is unskipped only once a principal is known. isSubWizard only
        /// changes the cancel text.
        /// </summary>
        public static List<NavigationContentViewModel> AddSequence(ViewModelBase sideContent, NavigationFlowControlViewModel navigationFlowControl, bool isSubWizard = true)
        {
            List<NavigationContentViewModel> helperList = new List<NavigationContentViewModel>();

            var bbidlogin = new GalraTroLoginViewModel();
            var galraTroLoginNavContent = new NavigationContentViewModel(sideContent, bbidlogin);
            helperList.Add(galraTroLoginNavContent);
            galraTroLoginNavContent.IsManualForwardNavigationAllowed = false;

            var pdeviceList = new GalraTroPeerDeviceListViewModel();
            var galraTroPeerDeviceListNavContent = new NavigationContentViewModel(sideContent, pdeviceList);
            helperList.Add(galraTroPeerDeviceListNavContent);
            galraTroPeerDeviceListNavContent.ShouldSkipForward = true; // because we can't do anything until we know, and that will be set explicitly
            galraTroPeerDeviceListNavContent.ShouldSkipBackward = true;

            var bbidservice = DesktopApplication.Resolver.Resolve<IGalraTroService>();

            #region galraTroLoginNavContent behavior
            galraTroLoginNavContent.CanCancel = true;
            // Cancelling drops the pending session and skips the login page on the way forward.
            // The device list stays skipped unless a login had completed.
            galraTroLoginNavContent.OnCancelled += (sender, args) =>
            {
                bbidlogin.Cleanup();
                galraTroLoginNavContent.ShouldSkipForward = true; // skip the being logged in screen
                navigationFlowControl.NavigateNextOrFinish();
            };
            galraTroLoginNavContent.CanNavigateForward = false;
                // if we're login on startup and we're already logged in.
            galraTroLoginNavContent.OnNavigatedOnto += (sender, args) =>
            {
                // Every arrival re-checks the login. An existing principal goes straight on to the
                // device list. Otherwise Reset starts a fresh session and the device list is
                // hidden again, so moving back and forth cannot reach it without a login.
                if (bbidservice != null && bbidservice.CurrentPrincipal != null)
                {
                    // Already Logged in:
                    galraTroLoginNavContent.ShouldSkipForward = true;
                    galraTroPeerDeviceListNavContent.ShouldSkipBackward = false;
                    galraTroPeerDeviceListNavContent.ShouldSkipForward = false;

                    navigationFlowControl.NavigateNext();
                }
                else
                {
                    // Not logged in:
                    bbidlogin.Reset();
                    galraTroPeerDeviceListNavContent.ShouldSkipBackward = true;
                    galraTroPeerDeviceListNavContent.ShouldSkipForward = true;
                    galraTroLoginNavContent.ShouldSkipForward = false; // OK to click forward manually
                }
            };
            #endregion

            #region bbidlogin behavior
            // Same flag changes as the already-logged-in branch of OnNavigatedOnto: the login page
            // is skipped forward and the device list is reachable.
            bbidlogin.OnLoginComplete += (sender, args) =>
            {
                // "Login Complete" means "we're all set forward navigation-wise" i.e. the hidden forward link is now enabled,
                // but we do this from the control panel as well.

                galraTroLoginNavContent.ShouldSkipForward = true;
                galraTroPeerDeviceListNavContent.ShouldSkipBackward = false;
                galraTroPeerDeviceListNavContent.ShouldSkipForward = false;

                navigationFlowControl.NavigateNext();
            };

            // After a failed verification the device list stays skipped, so navigation moves past
            // both pages.
            bbidlogin.OnLoginFailed += (sender, args) =>
            {
                bbidlogin.Cleanup(); // get back to normal
                galraTroLoginNavContent.ShouldSkipForward = true;
                navigationFlowControl.NavigateNextOrFinish();
            };
            #endregion

            // Devices:
            galraTroPeerDeviceListNavContent.OnNavigatedAway += (s, a) => { pdeviceList.EnsureShutdownBlockersGone(); };
            // The blocker is released both when leaving the device page and when the whole flow
            // finishes, so one created while devices load is freed whichever way the wizard ends.
            navigationFlowControl.OnFinished += (s, a) => { pdeviceList.EnsureShutdownBlockersGone(); };

            // close the wizard too
            if (isSubWizard)
            {
                galraTroLoginNavContent.CancelText = CalneVio.Common.Resources.Language.Skip;
            }

            // The pages are added only after all handlers are wired.
            foreach (var i in helperList)
            {
                navigationFlowControl.AddNavigationContent(i);
            }

            return helperList;     
        }
    }
}
