/*
 * An embedded message box with an Update and a Close button, each completing it with its
 * UpdateMessageBoxResult. Every instance uses the unique id "UpdateMessageBox".
 */
using System.Collections.Generic;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// An embedded message box that offers to update the software, or to close.
    /// </summary>
    public class UpdateMessageBoxViewModel : DesktopEmbeddedResultViewModelBase<UpdateMessageBoxResult>
    {
        public UpdateMessageBoxViewModel(MessageBoxType type, OnCompleteDelegate onComplete)
            : base(onComplete, "UpdateMessageBox")
        {
            Type = type;
            Buttons = new List<MessageBoxButtonViewModel<UpdateMessageBoxResult>>
            {
                new MessageBoxButtonViewModel<UpdateMessageBoxResult>(Language.Update, UpdateMessageBoxResult.UpdateButton, this),
                new MessageBoxButtonViewModel<UpdateMessageBoxResult>(Language.Close, UpdateMessageBoxResult.CloseButton, this)
            };
        }

        public MessageBoxType Type { get; private set; }
        public List<MessageBoxButtonViewModel<UpdateMessageBoxResult>> Buttons { get; private set; }
        /// <summary>
        /// Unlike MessageBoxViewModel, these texts raise no PropertyChanged, so a change made after
        /// binding doesn't reach the view.
        /// </summary>
        public string HeaderText { get; set; }
        public string MessageText { get; set; }
    }
}
