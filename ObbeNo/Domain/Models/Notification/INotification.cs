using ObbeNo.Common.Notification;
using ObbeNo.Domain.Localization;

namespace ObbeNo.Domain.Models.Notification;

/// <summary>
/// A notification as a user's list shows it. Message is the stored (serialized) message; Count is
/// how many notifications the entry stands for.
/// </summary>
public interface INotification
{
    long Id { get; }

    NotificationMessage Title { get; }

    string Message { get; }

    NotificationType Type { get; }

    MetaType MetaType { get; }

    DateTime Date { get; }

    Guid? UserId { get; }

    string UserName { get; }

    Guid? ConfigurationId { get; }

    bool IsPinned { get; }

    bool IsDismissible { get; }

    int Count { get; }
}
