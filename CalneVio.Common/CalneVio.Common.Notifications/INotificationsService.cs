/*
 * Contract for posting notifications about a device, each returning a NotificationHandle, and for
 * showing and clearing them. A notification takes a title, message and viewed callback, a plain
 * message, or a ready INotificationMessage.
 */
using System;
using CalneVio.Services.Device;
using Torrora.Common.Utilities.Notification;

namespace CalneVio.Common.Notifications
{
    /// <summary>The application's notifications: add them about a device, show them, clear them.</summary>
    public interface INotificationsService
    {
        NotificationHandle Notify(IDevice device, string title, string message, Action<bool> notificationViewedDelegate, NotificationSeverity severity = NotificationSeverity.Message);
        NotificationHandle Notify(IDevice device, string message, NotificationSeverity severity = NotificationSeverity.Message);
        NotificationHandle Notify(IDevice device, INotificationMessage message);
        void ShowNotifications();
        void ClearNotifications();
    }
}
