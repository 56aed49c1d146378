using System;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// A dialog shown inside the main window, above its content, until it finishes.
    /// </summary>
    public abstract class DesktopEmbeddedViewModelBase : ViewModelBase
    {
        /// <summary>Raised when the dialog is done; its owner removes it.</summary>
        public event EventHandler OnFinished;

        /// <summary>Identifies the kind of dialog, so that one kind is shown once.</summary>
        public virtual string UniqueId { get; set; }

        /// <summary>Closes the dialog without an answer.</summary>
        public virtual void Abort()
        {
            RaiseOnFinishedEvent();
        }

        protected void RaiseOnFinishedEvent()
        {
            EventHandler handler = OnFinished;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
