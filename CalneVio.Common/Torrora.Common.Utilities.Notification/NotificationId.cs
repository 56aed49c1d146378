namespace Torrora.Common.Utilities.Notification
{
    /// <summary>Identifies a kind of notification; None for a one-off one.</summary>
    public enum NotificationId
    {
        None,
        SyncProgress
    }
}
