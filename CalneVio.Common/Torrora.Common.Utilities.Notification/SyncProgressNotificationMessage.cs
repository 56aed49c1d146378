namespace Torrora.Common.Utilities.Notification
{
    /// <summary>A sync's progress; the notifier collapses these into one notification.</summary>
    public class SyncProgressNotificationMessage : NotificationMessage
    {
        public SyncProgressNotificationMessage()
        {
            Id = NotificationId.SyncProgress;
        }

        /// <summary>From 0 to 1.</summary>
        public double Progress { get; set; }

        public bool IsComplete { get; set; }
    }
}
