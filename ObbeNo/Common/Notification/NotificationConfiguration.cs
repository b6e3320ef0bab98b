namespace ObbeNo.Common.Notification;

/// <summary>
/// The settings section of the portal's notifications.
/// </summary>
public class NotificationConfiguration
{
    /// <summary>
    /// How often, in minutes, the portal asks for new notifications.
    /// </summary>
    public int NotificationsIntervalPeriod { get; set; } = 1;
}
