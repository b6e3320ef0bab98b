namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserTotalStatisticsForPortal : StatisticsForPortalBase
{
    public UserTotalStatisticsForPortal()
    {
        Items = [];
    }

    public List<UserTotalStatistics> Items { get; set; }
}
