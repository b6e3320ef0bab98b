/*
 * Notification event that reuses the NewNotificationInfo fields and can be built empty, from
 * values, or from an existing notification.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class NewNotificationEvent : NewNotificationInfo
{
    public NewNotificationEvent()
    {
    }

    public NewNotificationEvent(NotificationLevel level, Guid? customerId, Guid? userId)
        : base(level, customerId, userId)
    {
    }

    /// <summary>
    /// Copies only CustomerId, Level and UserId; a null argument throws here.
    /// </summary>
    public NewNotificationEvent(NewNotificationInfo notification)
    {
        CustomerId = notification.CustomerId;
        Level = notification.Level;
        UserId = notification.UserId;
    }
}
