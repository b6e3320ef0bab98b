namespace ObbeNo.Common.Notification;

/// <summary>
/// How a notification is shown: information, success, warning or error.
/// </summary>
public enum NotificationType
{
    Info,
    Success,
    Warning,
    Error
}
