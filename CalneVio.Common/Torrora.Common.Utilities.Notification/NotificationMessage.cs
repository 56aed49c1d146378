/*
 * A notification whose members are plain settable properties, plus a callback for an action
 * button. Summary falls back to Message when Title is null or empty, so a notification with only a
 * message set still has a one-line summary. Summary is virtual, so subclasses may override it.
 */
using System;

namespace Torrora.Common.Utilities.Notification
{
    public class NotificationMessage : INotificationMessage
    {
        public NotificationId Id { get; set; }
        public string Title { get; set; }

        /// <summary>Run by the notification's action button, when it has one.</summary>
        public System.Action ActionButtonAction { get; set; }
        public string Message { get; set; }
        public NotificationSeverity Severity { get; set; }
        public object Target { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsRead { get; set; }
        public Action<bool> NotificationViewedDelegate { get; set; }

        /// <summary>The title, else the message.</summary>
        public virtual string Summary
        {
            get { return string.IsNullOrEmpty(Title) ? Message : Title; }
        }
    }
}
