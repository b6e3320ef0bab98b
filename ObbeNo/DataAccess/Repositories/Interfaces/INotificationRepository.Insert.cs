using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface INotificationRepository
{
    /// <summary>
    /// Adds the notification and returns its id.
    /// </summary>
    long Insert(NotificationEntry entry);
}
