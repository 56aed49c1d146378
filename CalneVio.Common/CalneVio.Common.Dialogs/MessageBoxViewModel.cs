/*
 * An embedded message box whose buttons each complete it with a MessageBoxResult. Pressing a
 * button runs its command, which calls Complete on this box, so the answer reaches the callback
 * and OnFinished is raised. The header and message texts notify their bindings when changed.
 */
using System.Collections.Generic;
using System.Windows;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// An embedded message box: a header, a message, and the buttons of a MessageBoxButton choice.
    /// </summary>
    public class MessageBoxViewModel : DesktopEmbeddedResultViewModelBase<MessageBoxResult>
    {
        private string _headerText;
        private string _messageText;

        public MessageBoxViewModel(MessageBoxType type, MessageBoxButton button, OnCompleteDelegate onComplete, string uniqueId)
            : base(onComplete, uniqueId)
        {
            Type = type;
            // Buttons are built in display order. YesNo and YesNoCancel start with Yes, No, and
            // any other choice starts with OK; OKCancel and YesNoCancel end with Cancel. For
            // example, OKCancel gives OK, Cancel, and each button holds this box as the owner it
            // completes.
            Buttons = new List<MessageBoxButtonViewModel<MessageBoxResult>>();
            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new MessageBoxButtonViewModel<MessageBoxResult>(Language.Yes, MessageBoxResult.Yes, this));
                Buttons.Add(new MessageBoxButtonViewModel<MessageBoxResult>(Language.No, MessageBoxResult.No, this));
            }
            else
            {
                Buttons.Add(new MessageBoxButtonViewModel<MessageBoxResult>(Language.Ok, MessageBoxResult.OK, this));
            }
            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new MessageBoxButtonViewModel<MessageBoxResult>(Language.Cancel, MessageBoxResult.Cancel, this));
            }
        }

        public MessageBoxType Type { get; private set; }
        public List<MessageBoxButtonViewModel<MessageBoxResult>> Buttons { get; private set; }

        /// <summary>
        /// The setters raise PropertyChanged, so text set after the box is bound still reaches its
        /// view.
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; OnPropertyChanged("HeaderText"); }
        }

        public string MessageText
        {
            get { return _messageText; }
            set { _messageText = value; OnPropertyChanged("MessageText"); }
        }
    }
}
