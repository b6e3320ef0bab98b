using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A notification of the portal: for one user, a customer's users or all users (Level), with its
/// title and message as serialized localization keys and arguments.
/// </summary>
public class NotificationEntry
{
    public long Id { get; set; }

    public NotificationLevel Level { get; set; }

    public Guid? UserId { get; set; }

    public Guid? CustomerId { get; set; }

    public Guid? ConfigurationId { get; set; }

    /// <summary>
    /// An ObbeNo.Common.Notification.NotificationType value.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// An ObbeNo.Common.Notification.MetaType value.
    /// </summary>
    public int MetaType { get; set; }

    public bool HighPriority { get; set; }

    public string Title { get; set; }

    public string Message { get; set; }

    public DateTime Date { get; set; }

    public bool Viewed { get; set; }
}
