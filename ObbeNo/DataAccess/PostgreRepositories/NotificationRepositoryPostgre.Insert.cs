/*
 * Adds one notification and returns its generated Id, sending Level as its int value; the entry's
 * own Id is not set.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class NotificationRepositoryPostgre
{
    public long Insert(NotificationEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // The stored int Level is what the visibility condition used by the list queries compares
        // with 0, 1 and 2.
        return connection.ExecuteScalar<long>(@"
INSERT INTO Notifications (Level, UserId, CustomerId, ConfigurationId, Type, MetaType, HighPriority, Title, Message, Date, Viewed)
VALUES (@Level, @UserId, @CustomerId, @ConfigurationId, @Type, @MetaType, @HighPriority, @Title, @Message, @Date, @Viewed)
RETURNING Id", new
        {
            Level = (int)entry.Level,
            entry.UserId,
            entry.CustomerId,
            entry.ConfigurationId,
            entry.Type,
            entry.MetaType,
            entry.HighPriority,
            entry.Title,
            entry.Message,
            entry.Date,
            entry.Viewed
        });
    }
}
