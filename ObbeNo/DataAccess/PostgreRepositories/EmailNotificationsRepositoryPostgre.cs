using Dapper;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class EmailNotificationsRepositoryPostgre : RepositoryPostgreBase, IEmailNotificationsRepository
{
    public EmailNotificationsRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<EmailNotificationModel> Get(Guid projectId)
    {
        using var connection = OpenConnection();
        return connection.Query<EmailNotificationModel>("SELECT * FROM EmailNotifications WHERE ProjectId = @projectId ORDER BY Id", new { projectId }).ToList();
    }
}
