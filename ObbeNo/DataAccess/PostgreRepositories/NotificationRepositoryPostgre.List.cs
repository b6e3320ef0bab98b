/*
 * Reads notifications for one user and marks them viewed. Every query shares the VisibleToUser
 * condition, spliced in as SQL text. That condition needs a @userId parameter, so each call passes
 * userId even when it filters on nothing else. GetForUser and CountForUser see only unviewed
 * notifications, GetMinDate looks at viewed ones too, and SetViewed marks only notifications the
 * user can see.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class NotificationRepositoryPostgre
{
    // Level 0 is for everyone, 1 for the users of CustomerId, 2 for UserId.
    private const string VisibleToUser = @"(n.Level = 0
    OR (n.Level = 1 AND n.CustomerId = (SELECT u.""CustomerId"" FROM ""AspNetUsers"" u WHERE u.""Id"" = @userId))
    OR (n.Level = 2 AND n.UserId = @userId))";

    public IEnumerable<NotificationListEntry> GetForUser(Guid userId, long? minIdExclusive, Guid? projectId, Guid? configurationId, int[]? metaTypes,
        DateTime? dateFrom, DateTime? dateTo, int startIndex, int? maxCount)
    {
        using var connection = OpenConnection();
        // Newest first; a null maxCount gives LIMIT NULL, which Postgres treats as no limit, and
        // startIndex 20 with maxCount 10 returns the 21st to 30th newest. The LEFT JOIN keeps
        // notifications that have no user, with a null UserName.
        return connection.Query<NotificationListEntry>($@"
SELECT n.*, u.""UserName"" AS UserName FROM Notifications n LEFT JOIN ""AspNetUsers"" u ON u.""Id"" = n.UserId
WHERE {VisibleToUser} AND NOT n.Viewed
  AND (@minIdExclusive::bigint IS NULL OR n.Id > @minIdExclusive)
  AND (@configurationId::uuid IS NULL OR n.ConfigurationId = @configurationId)
  AND (@projectId::uuid IS NULL OR n.ConfigurationId IN (SELECT c.Id FROM Configurations c WHERE c.ProjectId = @projectId))
  AND (@metaTypes::int[] IS NULL OR n.MetaType = ANY(@metaTypes))
  AND (@dateFrom::timestamptz IS NULL OR n.Date >= @dateFrom)
  AND (@dateTo::timestamptz IS NULL OR n.Date <= @dateTo)
ORDER BY n.Id DESC OFFSET @startIndex LIMIT @maxCount", new { userId, minIdExclusive, projectId, configurationId, metaTypes, dateFrom, dateTo, startIndex, maxCount }).ToList();
    }

    public long CountForUser(Guid userId)
    {
        using var connection = OpenConnection();
        return connection.ExecuteScalar<long>($"SELECT count(*) FROM Notifications n WHERE {VisibleToUser} AND NOT n.Viewed", new { userId });
    }

    public DateTime? GetMinDate(Guid userId)
    {
        using var connection = OpenConnection();
        // Null when the user can see no notifications.
        return connection.ExecuteScalar<DateTime?>($"SELECT min(n.Date) FROM Notifications n WHERE {VisibleToUser}", new { userId });
    }

    public void SetViewed(Guid userId, IEnumerable<long> ids)
    {
        using var connection = OpenConnection();
        // Ids the user can't see are skipped, not rejected.
        connection.Execute($"UPDATE Notifications n SET Viewed = true WHERE n.Id = ANY(@ids) AND {VisibleToUser}", new { userId, ids = ids.ToArray() });
    }
}
