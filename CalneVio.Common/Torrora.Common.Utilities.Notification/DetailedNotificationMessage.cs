namespace Torrora.Common.Utilities.Notification
{
    /// <summary>A notification with details the user can open.</summary>
    public class DetailedNotificationMessage : NotificationMessage
    {
        public string Details { get; set; }
    }
}
