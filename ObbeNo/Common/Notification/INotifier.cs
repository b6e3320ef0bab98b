using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Common.Notification;

/// <summary>
/// Tells the connected portals that a new notification is there for them.
/// </summary>
public interface INotifier
{
    void Notify(NewNotificationInfo notification);
}
