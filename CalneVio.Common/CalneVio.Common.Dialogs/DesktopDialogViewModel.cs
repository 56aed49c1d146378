using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// The model of a dialog window: title, image, message, explanation, custom content and buttons.
    /// The window sets CloseNow; OnComplete runs when the dialog closes.
    /// </summary>
    public class DesktopDialogViewModel : ViewModelBase
    {
        private bool _isValid = true;

        public DesktopDialogViewModel()
        {
            Buttons = new ObservableCollection<DialogButton>();
        }

        public string Title { get; set; }
        public string Image { get; set; }
        public string MessageText { get; set; }
        public string ExplanationText { get; set; }
        public object CustomContent { get; set; }
        public ObservableCollection<DialogButton> Buttons { get; private set; }

        /// <summary>The window shows that work is going on.</summary>
        public bool ShowWaitSpinner { get; set; }

        /// <summary>The dialog is shown as a banner rather than a box.</summary>
        public bool IsBannerStyle { get; set; }

        /// <summary>Set to false, it closes the window.</summary>
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>The result of the button that closed the dialog.</summary>
        public object Result { get; set; }

        /// <summary>Closes the dialog window (argument: its dialog result).</summary>
        public Action<bool> CloseNow { get; set; }

        /// <summary>Run when the dialog has closed.</summary>
        public ICommand OnComplete { get; set; }
    }
}
