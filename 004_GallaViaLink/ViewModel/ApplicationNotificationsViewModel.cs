using Torrora.Common.Utilities.Notification;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// View model for the application notifications
    /// </summary>
    public class ApplicationNotificationsViewModel : ViewModelBase
    {
        /// <summary>
        /// Nothing in this class ties the three values together, so whoever sets them must keep
        /// summary, severity and flag consistent.
        /// </summary>
        private string _notificationSummary;
        private NotificationSeverity _notificationSeverity;
        private bool _hasTopNotification;

        /// <summary>
        /// The text of the top notification. Null if no notifications
        /// </summary>
        public string TopNotificationSummary
        {
            get
            {
                return _notificationSummary;
            }

            set
            {
                // Skipping equal values stops PropertyChanged from firing when nothing changed, so
                // bindings do not refresh needlessly.
                if (_notificationSummary == value)
                {
                    return;
                }

                _notificationSummary = value;
                // This string must match the property name exactly; renaming the property without
                // updating it silently breaks bindings.
                OnPropertyChanged("TopNotificationSummary");
            }
        }

        /// <summary>
        /// The severity level of the top notification. Unknown if no notifications
        /// </summary>
        public NotificationSeverity TopNotificationSeverity
        {
            get
            {
                return _notificationSeverity;
            }

            set
            {
                if (_notificationSeverity == value)
                {
                    return;
                }

                _notificationSeverity = value;
                OnPropertyChanged("TopNotificationSeverity");
            }
        }

        /// <summary>
        /// True if there are any notifications, false otherwise
        /// </summary>
        public bool HasTopNotification
        {
            get
            {
                return _hasTopNotification;
            }

            set
            {
                if (_hasTopNotification == value)
                {
                    return;
                }

                _hasTopNotification = value;
                OnPropertyChanged("HasTopNotification");
            }
        }
    }
}
