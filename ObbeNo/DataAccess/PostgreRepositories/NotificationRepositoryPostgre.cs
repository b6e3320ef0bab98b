/*
 * Gives NotificationRepositoryPostgre its base class, interface and constructor; its queries are
 * Insert, GetForUser, CountForUser, GetMinDate and SetViewed.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class NotificationRepositoryPostgre : RepositoryPostgreBase, INotificationRepository
{
    public NotificationRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
