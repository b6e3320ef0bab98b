namespace ObbeNo.Domain.Notification;

/// <summary>
/// How urgently a notification asks for the user's attention.
/// </summary>
public enum NotificationPriority
{
    Normal,
    High
}
