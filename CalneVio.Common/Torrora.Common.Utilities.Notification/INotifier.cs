namespace Torrora.Common.Utilities.Notification
{
    /// <summary>Takes notifications for the user.</summary>
    public interface INotifier
    {
        NotificationHandle Notify(INotificationMessage message);
    }
}
