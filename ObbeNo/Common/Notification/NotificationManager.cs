using MelveVia.Grpc.Common.Models;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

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

        notification.Id = _notificationRepository.Insert(notification);
        _notifier.Notify(new NewNotificationInfo(notification.Level, notification.CustomerId, notification.UserId));
    }
}
