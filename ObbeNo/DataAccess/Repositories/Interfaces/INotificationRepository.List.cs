using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface INotificationRepository
{
    /// <summary>
    /// The notifications a user sees and has not viewed (the user's own, the user's customer's and
    /// everyone's), newest first; the optional values narrow them, startIndex and maxCount page them.
    /// </summary>
    IEnumerable<NotificationListEntry> GetForUser(Guid userId, long? minIdExclusive, Guid? projectId, Guid? configurationId, int[]? metaTypes,
        DateTime? dateFrom, DateTime? dateTo, int startIndex, int? maxCount);

    /// <summary>
    /// How many notifications the user sees and has not viewed.
    /// </summary>
    long CountForUser(Guid userId);

    /// <summary>
    /// The date of the user's oldest notification, or null.
    /// </summary>
    DateTime? GetMinDate(Guid userId);

    /// <summary>
    /// Marks the given notifications, of those the user sees, as viewed.
    /// </summary>
    void SetViewed(Guid userId, IEnumerable<long> ids);
}
