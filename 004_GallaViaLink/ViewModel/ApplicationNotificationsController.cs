/*
 * Collects notification messages for the shell and keeps the status-bar summary in step with them.
 * Sync progress messages are handed to a SyncNotificationAggregator, which is given this
 * controller as its Notifier. Every other message is time-stamped, stored in a list guarded by a
 * lock on that list, and reflected in ViewModel as the newest unread message. Each Notify returns
 * a handle that removes its message again. ShowNotifications opens a modal dialog over a snapshot
 * of the list, and while that dialog is open Notify also forwards new messages to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.Notifications;
using CalneVio.Common.Utils;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Handles the notifications view model
    /// </summary>    
    public class ApplicationNotificationsController : INotifier, INotificationsService
    {
        public ApplicationNotificationsViewModel ViewModel { get; private set; }
        private readonly List<INotificationMessage> _notificationMessages = new List<INotificationMessage>();
        private CalneVio.Common.Utils.SyncNotificationAggregator _syncAggregator;
        private ApplicationNotificationDialogViewModel _activeNotificationDialog;

        public ApplicationNotificationsController()
        {
            ViewModel = new ApplicationNotificationsViewModel();
            _syncAggregator = new SyncNotificationAggregator() { Notifier = this };

            UpdateNotificationSummary();
        }

        /// <summary>
        /// Sync progress messages return the aggregator's handle and are neither time-stamped,
        /// stored nor counted in the summary.
        /// </summary>
        public NotificationHandle Notify(INotificationMessage message)
        {
            lock (_notificationMessages)
            {
                if (message is SyncProgressNotificationMessage)
                {
                    // handle sync processing specially to collapse the notifications so that we get the aggregated view
                    LogService.Logger.InfoFormat("An Sync Aggregator added. Title: {0}", message.Title);
                    LogService.Logger.DebugFormat("Aggregator Message: {0}", message.Message);
                    LogService.Logger.DebugFormat("Aggregator Summary: {0}", message.Summary);
                    return _syncAggregator.Notify(message);
                }

                LogService.Logger.InfoFormat("An notification message added. Title: {0}", message.Title);
                LogService.Logger.DebugFormat("Notification Message: {0}", message.Message);
                LogService.Logger.DebugFormat("Notification Summary: {0}", message.Summary);

                // Any timestamp the caller set is overwritten, so ordering in the dialog and in
                // the summary follows arrival order here.
                message.TimeStamp = DateTime.Now;
                _notificationMessages.Add(message);

                // The dialog field is read under the same lock that ShowNotifications holds while
                // taking its snapshot, so each message is either in the snapshot or forwarded
                // here, never both or neither.
                if (_activeNotificationDialog != null)
                {
                    _activeNotificationDialog.Notify(message);
                }

                UpdateNotificationSummary();
            }

            // The handle is built outside the lock and, when used, removes only this message from
            // the list; an open dialog keeps showing it.
            return new NotificationHandle(() =>
            {
                ClearNotification(message);
            });
        }

        private void ClearNotification(INotificationMessage message)
        {
            lock (_notificationMessages)
            {
                _notificationMessages.Remove(message);
            }

            UpdateNotificationSummary();
        }

        public NotificationHandle Notify(IDevice device, string title, string message, Action<bool> notificationViewedDelegate, NotificationSeverity severity = NotificationSeverity.Message)
        {
            return Notify(new NotificationMessage
            {
                Id = NotificationId.None,
                Title = title,
                Message = message,
                Severity = severity,
                Target = device,
                NotificationViewedDelegate = notificationViewedDelegate
            });
        }

        /// <summary>
        /// The text becomes the Title while Message stays unset.
        /// </summary>
        public NotificationHandle Notify(IDevice device, string message, NotificationSeverity severity = NotificationSeverity.Message)
        {
            return this.Notify(new NotificationMessage
            {
                Id = NotificationId.None,
                Title = message,
                Severity = severity,
                Target = device
            });
        }

        /// <summary>
        /// The device argument is not used; the message is passed on unchanged.
        /// </summary>
        public NotificationHandle Notify(IDevice device, INotificationMessage message)
        {
            return this.Notify(message);
        }

        public void ShowNotifications()
        {
            // Only one dialog at a time: a second call returns at once while the first dialog's
            // ShowDialog call is still blocking.
            if (_activeNotificationDialog != null) { return; }

            List<INotificationMessage> notificationSnapshot = null;
            lock (_notificationMessages)
            {
                notificationSnapshot = new List<INotificationMessage>(_notificationMessages);

                // set with the snapshot, so that Notify hands the dialog each later message
                _activeNotificationDialog = new ApplicationNotificationDialogViewModel(
                    this,
                    notificationSnapshot);
            }
            // The finally block clears the field even if ShowDialog throws, so later messages stop
            // going to a closed dialog and the dialog can be opened again.
            try
            {
                _activeNotificationDialog.ShowDialog();
            }
            finally
            {
                lock (_notificationMessages)
                {
                    _activeNotificationDialog = null;
                }
            }
        }

        public void ClearNotifications()
        {
            lock (_notificationMessages)
            {
                _notificationMessages.Clear();
            }

            UpdateNotificationSummary();
        }

        /// <summary>
        /// Picks the unread message with the latest TimeStamp. For example, with an unread message
        /// at 10:00 and a read one at 10:05, the 10:00 summary is shown. An empty list, or one with
        /// only read messages, takes the else branch and sets the Unknown severity with a null
        /// summary.
        /// </summary>
        private void UpdateNotificationSummary()
        {
            lock (_notificationMessages)
            {
                var lastMessage = _notificationMessages
                    .OrderByDescending(x => x.TimeStamp)
                    .Where(x => x.IsRead == false)
                    .FirstOrDefault();

                if (lastMessage != null)
                {
                    ViewModel.HasTopNotification = true;
                    ViewModel.TopNotificationSummary = lastMessage != null ? lastMessage.Summary : Resources.Language.ToastDefaultError;
                    ViewModel.TopNotificationSeverity = lastMessage == null ? NotificationSeverity.Unknown : lastMessage.Severity;
                }
                else
                {
                    ViewModel.HasTopNotification = false;
                    ViewModel.TopNotificationSeverity = NotificationSeverity.Unknown;
                    ViewModel.TopNotificationSummary = null;
                }
            }
        }
    }
}
