/*
 * Builds a blocking login wizard with a desktop summary as its side content. It adds the login
 * page sequence with isSubWizard false, so the cancel text is not replaced with Skip. It relays
 * the flow control's finish as OnFinished and then opens the first page.
 */
using System;
using Unity;
using CalneVio.Common;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    internal class GalraTroLoginWizardViewModel : ShellEmbeddedWizardViewModel
    {
        public EventHandler OnFinished;

        private DesktopSummaryViewModel _desktopSummaryViewModel;

        #region Model Stuff

        public GalraTroLoginWizardViewModel()
        {
            var ndc = App.Resolver.Resolve<IInternalDesktopViewController>().CreateDialogController();
            this.DialogCollection = ndc.DialogCollection;

            this._desktopSummaryViewModel = new DesktopSummaryViewModel();
            this._desktopSummaryViewModel.ShowView(/* showSummary */ true); ;

            // Pages must be added before NavigateFirst below, or there is nothing to navigate
            // onto.
            GalraTroLoginWizardFactory.AddSequence(_desktopSummaryViewModel, this.NavigationFlowControl, /* isSubWizard */ false);

            this.NavigationFlowControl.OnFinished += (sender, args) =>
                {
                    Eventer.Raise(this, OnFinished);
                };

           this.NavigationFlowControl.NavigateFirst();
        }
        #endregion
    }
}
