/*
 * View model for a dismiss-only embedded dialog that shows a caller-supplied explanation of why
 * the desktop cannot exit. Its cancel command finishes the dialog and then runs the caller's
 * dismissal callback.
 */
using System;
using System.Windows.Input;

using CalneVio.Common;
using CalneVio.Common.Dialogs;


namespace CalneVio.Shell.Dialogs
{
    public class DesktopCannotExitViewModel : DesktopEmbeddedViewModelBase  
    {
        public DesktopCannotExitViewModel(string explanationText, Action OnDismiss)
        {
            // Abort raises the finished event before OnDismiss runs, so the caller's callback sees
            // a dialog that has already finished.
            OnCancel = new CommandBase((arg)=>
                                           {
                                               Abort();
                                               OnDismiss();
                                           }); 
            ExplanationText = explanationText;
        }

        public string ExplanationText { get; set; }

        public ICommand OnCancel { get; private set; }

        #region DesktopEmbeddedViewModelBase Members
        /// <summary>
        /// The id is fixed, and assignments are ignored.
        /// </summary>
        public override string UniqueId
        {
            get { return "DesktopCannotExit"; }
            set { }
        }

        public override void Abort()
        {
            RaiseOnFinishedEvent();
        }
        #endregion
    }
}
