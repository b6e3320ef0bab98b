using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.Models.Notification;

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

    /// <summary>
    /// The notifications of the filter's user that the filter selects, newest first.
    /// </summary>
    IEnumerable<INotification> GetNotifications(NotificationFilter filter);

    /// <summary>
    /// How many notifications the user has not viewed.
    /// </summary>
    long GetNotificationsTotalCount(Guid userId);

    /// <summary>
    /// The date of the user's oldest notification, or null when there is none.
    /// </summary>
    DateTime? GetNotificationMinDate(Guid userId);

    void SetNotificationsAsViewed(Guid userId, IEnumerable<long> notificationIds);
}
