using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Unity;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// View model for the notification dialog
    /// </summary>    
    class ApplicationNotificationDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Only used to clear the controller's stored messages when the user dismisses all.
        /// </summary>
        private readonly ApplicationNotificationsController _notificationsController;
        private readonly ApplicationNotificationDialogView _view;

        /// <summary>
        /// All of the notification messages
        /// </summary>
        public ObservableCollection<NotificationViewModel> Notifications { get; private set; }

        /// <summary>
        /// The close button command
        /// </summary>
        public ICommand CloseDialogCommand { get; set; }

        /// <summary>
        /// The dismiss all command
        /// </summary>
        public ICommand DismissAllCommand { get; set; }

        /// <summary>
        /// Run when the dialog is closed
        /// </summary>
        public ICommand CloseCommand { get; set; }

        private void InitializeCommands()
        {
            CloseDialogCommand = new CommandBase(p =>
            {
                // Setting DialogResult on a window shown with ShowDialog closes it, so the
                // controller's ShowNotifications call returns and drops its reference to this
                // dialog.
                _view.DialogResult = true;
            });

            DismissAllCommand = new CommandBase(p =>
            {
                // Clears both this dialog's copy and the controller's list, so the status bar
                // summary goes empty as well.
                Notifications.Clear();
                _notificationsController.ClearNotifications();
            });

            CloseCommand = new CommandBase(p =>
            {
                _view.DialogResult = true;
            });
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ApplicationNotificationDialogViewModel(
            ApplicationNotificationsController applicationNotificationsController,
            List<INotificationMessage> notificationMessages)
        {            
            _view = new ApplicationNotificationDialogView() { DataContext = this };
            _notificationsController = applicationNotificationsController;

            Notifications = new ObservableCollection<NotificationViewModel>();
            // Newest first, which matches Notify inserting later messages at the top.
            foreach (INotificationMessage message in notificationMessages.OrderByDescending(x => x.TimeStamp).ToList())
            {
                Notifications.Add(new NotificationViewModel(message));
            }

            InitializeCommands();
        }

        ///<summary>
        /// Shows the notifications dialog
        ///</summary>
        public void ShowDialog()
        {            
            // Owned by the main window so the modal dialog stays above it.
            _view.Owner = DesktopApplication.Resolver.Resolve<MainWindow>();
            _view.ShowDialog();
        }

        ///<summary>
        /// Called to notify this model of a new message.
        ///</summary>
        ///<param name="message">The message</param>
        internal void Notify(INotificationMessage message)
        {
            // The controller calls this while holding its lock, possibly off the UI thread.
            // BeginInvoke marshals the change to the thread that owns the bound collection without
            // waiting for it.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                Notifications.Insert(0, new NotificationViewModel(message));
            }));
        }
    }
}
