/*
 * Hosts the component upgrade as a single-page wizard inside the main window and ties that page to
 * ComponentUpgradeOperationViewModel. The constructor builds the page, routes its cancel action to
 * CancelOperation and routes the operation's completion event to Finish. LaunchWizard must then be
 * called to show the page and start the background work. On failure or cancel Finish removes the
 * page again. On success the page stays, because the main window is already being closed.
 */
using System;

using Unity;

using CalneVio.Common.ViewModel;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel.ComponentUpgradeWizard
{

    /// <summary>
    /// View model which controls stages of the component upgrade wizard
    /// </summary>
    internal class ComponentUpgradeWizardViewModel : ShellEmbeddedWizardViewModel
    {
        #region Private Fields ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// Source for the side content which always visible
        /// </summary>
        private SideContentViewModel _sideContentViewModel;

        // Source with upgrading logic
        private ComponentUpgradeOperationViewModel _operationViewModel;

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Constructors /////////////////////////////////////////////////////////////////////

        public ComponentUpgradeWizardViewModel(string componentName, string installerUrl)
        {
            _sideContentViewModel = new SideContentViewModel();

            _operationViewModel = new ComponentUpgradeOperationViewModel(componentName, installerUrl);
            // The completion event arrives on the operation's background thread, which is why
            // Finish marshals its UI work through the dispatcher.
            _operationViewModel.OnOperationCompleted += (sender, args) => Finish(_operationViewModel.IsSuccessful);

            // Finish is disabled, so the page can only end through cancellation or the operation
            // completing.
            var pageViewModel = new NavigationContentViewModel(_sideContentViewModel, _operationViewModel)
            {
                CanFinish = false,
                CanCancel = true
            };

            // Cancel only requests a stop; the page is removed later, when the completion event
            // reaches Finish with a false result.
            pageViewModel.OnCancelled += (sender, args) => _operationViewModel.CancelOperation();

            // Configure navigation
            NavigationFlowControl.AddNavigationContent(pageViewModel);

            NavigationFlowControl.NavigateFirst();
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Public Methods ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// Displays wizard's view and starts download and upgrading process
        /// </summary>
        public void LaunchWizard()
        {
            // The page is pushed synchronously on the dispatcher so it is already on screen before
            // the operation starts and sets its first status.
            Dispatcher.Invoke(new Action(
                                  () =>
                                      {
                                          LogService.Logger.DebugFormat("Launch wizard component upgrade wizard");
                                          var mainWindowVM = App.Resolver.Resolve<Common.ViewModel.MainWindowViewModel>();
                                          mainWindowVM.PushMainWireframeContent(this);
                                      }));

            _operationViewModel.StartOperation();
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Protected Methods ////////////////////////////////////////////////////////////////

        /// <summary>
        /// Hides the wizard view. Should only be used for success scenarios
        /// </summary>
        protected void Finish (bool isSuccessful)
        {
            if (isSuccessful)
            {
                // Desktop should quit soon.
                return;
            }

            // Reached after failure or cancellation; popping this wizard returns the main window
            // to the content it showed before LaunchWizard.
            Dispatcher.Invoke(new Action(
                                  () =>
                                      {
                                          var mainWindowVM = App.Resolver.Resolve<Common.ViewModel.MainWindowViewModel>();
                                          mainWindowVM.PopMainWireframeContent(this);
                                      }));
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////
    }
}
