/*
 * Builds a lock dialog that asks for a device password, shows which attempt this is out of the
 * total, and exposes the typed password as a SecureString. When the caller passes no maximum, the
 * total is taken from static fields shared by every prompt and kept per device PIN. The dialog
 * listens to the device's property changes and closes itself if the device detaches; it stops
 * listening when the dialog completes.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;
using CheckBox = System.Windows.Controls.CheckBox;

namespace CalneVio.Shell.Dialogs
{
    public class PasswordPromptViewModel : DesktopDialogViewModel
    {
        private PasswordPromptView _view;

        private static uint _pin;       // the device PIN this class is dealing with
        private static uint _totalAttempts; // the max number of attempts we've seen for the _pin device
        public IDevice Device { get; private set; }
        public static uint TotalAttempts { get; private set; }
        public uint RemainingAttempts { get; private set; }
        public ICommand ResetErrorCommand { get; private set; }

        public bool IsCapsLockOn
        {
            get { return System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital); }
        }

        public string AttemptsRemaining { get; set; }
                
        public SecureString SecurePassword
        {
            // Reads straight from the password box in the view, so it is only usable once the
            // constructor has created _view.
            get { return _view.tbPassword.SecurePassword; }
        }

        public PasswordPromptViewModel(IDevice device, uint attemptsLeft, uint attemptsMax)
        {
            Device = device;
            RemainingAttempts = attemptsLeft;

            Title = string.Format(Language.PasswordLockedHeader, device.FriendlyName);
            MessageText = Language.PasswordPromptTitle;
            Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_lock_24x24.png";

            // A zero maximum means the caller does not know it, so the largest remaining count
            // seen for this PIN is used instead; for example, a first prompt with 10 left stores
            // 10, and a later prompt with 8 left still shows a total of 10.
            if (attemptsMax == 0)
            {
                // A different PIN discards the cached total, and a higher remaining count than the
                // cache raises it.
                if (device.PIN != _pin || _totalAttempts < attemptsLeft)
                {
                    _totalAttempts = attemptsLeft;
                    _pin = device.PIN;
                }
                
                attemptsMax = _totalAttempts;
            }

            TotalAttempts = attemptsMax;

            // Turns remaining attempts into the current attempt number; with a total of 5 and 3
            // remaining this shows attempt 3 of 5.
            AttemptsRemaining = string.Format(Language.AttemptsRemaining, TotalAttempts - RemainingAttempts + 1, TotalAttempts);

            Buttons.Add(new DialogButton(Language.Ok, true));
            Buttons.Add(new DialogButton(Language.Cancel, false));

            CustomContent = _view = new PasswordPromptView(this);
            Device.PropertyChanged += OnDevicePropertyChanged;

            // Unsubscribing on completion stops the device from holding a reference to this dialog
            // after it closes.
            OnComplete = new CommandBase((p) => Device.PropertyChanged -= OnDevicePropertyChanged);
        }
        
        private void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAttached" && !Device.IsAttached)
            {
                // Queues the close onto the application dispatcher rather than closing inside the
                // property-changed handler.
                Application.Current.Dispatcher.BeginInvoke(new Action(
                    () => CloseNow.Invoke(false)
                    ));
            }
        }

        public void HandleCapsLock()
        {
            OnPropertyChanged("IsCapsLockOn");
        }
    }
}
