/*
 * Each added notification goes into the repository first, and only then are the connected portals
 * signalled with its level, customer and user. Reads pass the filter's fields unchanged to the
 * repository and wrap each returned row in the domain notification type.
 */
using MelveVia.Grpc.Common.Models;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Models.Notification;

namespace ObbeNo.Common.Notification;

/// <summary>
/// Stores notifications in the database and pushes a "new notification" signal through the
/// notifier.
/// </summary>
public class NotificationManager : INotificationManager
{
    private readonly INotificationRepository _notificationRepository;
    private readonly INotifier _notifier;

    public NotificationManager(INotificationRepository notificationRepository, INotifier notifier)
    {
        _notificationRepository = notificationRepository ?? throw new ArgumentNullException(nameof(notificationRepository));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    public void AddNotification(NotificationEntry notification)
    {
        ArgumentNullException.ThrowIfNull(notification);

        // The id the repository returns is written back onto the caller's entry, so the caller
        // sees the stored id. If the insert throws, no signal is sent.
        notification.Id = _notificationRepository.Insert(notification);
        _notifier.Notify(new NewNotificationInfo(notification.Level, notification.CustomerId, notification.UserId));
    }

    public IEnumerable<INotification> GetNotifications(NotificationFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);

        // Meta types reach the repository as their integer values, and a null array stays null.
        // Each row is wrapped in a domain notification only as the result is enumerated.
        return _notificationRepository.GetForUser(filter.UserId, filter.MinNotificationIdExclusive, filter.ProjectId, filter.ConfigurationId,
                filter.MetaTypes?.Select(t => (int)t).ToArray(), filter.DateFrom, filter.DateTo, filter.StartIndex, filter.MaxCount)
            .Select(entry => new ObbeNo.Domain.Models.Notification.Notification(entry));
    }

    public long GetNotificationsTotalCount(Guid userId) => _notificationRepository.CountForUser(userId);

    public DateTime? GetNotificationMinDate(Guid userId) => _notificationRepository.GetMinDate(userId);

    public void SetNotificationsAsViewed(Guid userId, IEnumerable<long> notificationIds)
    {
        ArgumentNullException.ThrowIfNull(notificationIds);
        _notificationRepository.SetViewed(userId, notificationIds);
    }
}
