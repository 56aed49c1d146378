/*
 * Severity levels of a notification, from Unknown up to Critical.
 */
namespace Torrora.Common.Utilities.Notification
{
    public enum NotificationSeverity
    {
        Unknown,
        Message,
        Informational,
        Warning,
        Error,
        Critical
    }
}
