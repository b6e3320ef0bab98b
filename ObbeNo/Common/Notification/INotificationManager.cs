using ObbeNo.DataAccess.Models;

namespace ObbeNo.Common.Notification;

/// <summary>
/// Keeps the portal's notifications.
/// </summary>
public interface INotificationManager
{
    /// <summary>
    /// Stores the notification and tells the portals of the users it is for.
    /// </summary>
    void AddNotification(NotificationEntry notification);
}
