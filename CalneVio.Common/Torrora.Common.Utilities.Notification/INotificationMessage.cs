using System;

namespace Torrora.Common.Utilities.Notification
{
    /// <summary>A notification for the user: about a device (Target) or the computer (null).</summary>
    public interface INotificationMessage
    {
        NotificationId Id { get; set; }
        string Title { get; set; }
        string Message { get; set; }

        /// <summary>One line that stands for the notification in the status bar.</summary>
        string Summary { get; }

        NotificationSeverity Severity { get; set; }
        object Target { get; set; }
        DateTime TimeStamp { get; set; }
        bool IsRead { get; set; }

        /// <summary>Told when the user has seen the notification (true) or dismissed it unseen (false).</summary>
        Action<bool> NotificationViewedDelegate { get; set; }
    }
}
