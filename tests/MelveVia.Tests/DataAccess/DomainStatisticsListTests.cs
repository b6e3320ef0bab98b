/*
 * Checks DomainStatisticsRepositoryPostgre against five DomainStatistics rows for four users of a
 * domain named at random. Each test creates its own domain, so rows left in the shared fixture
 * database by other tests do not change its counts or sums.
 */
using Dapper;
using ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The domain statistics page (DomainStatisticsHelper) lists a domain's users a page at a
    // time (pages from 0), sorted and filtered, and sums the domain's figures per item type.
    public class DomainStatisticsListTests : IClassFixture<PostgresDatabase>
    {
        private readonly PostgresDatabase _database;

        public DomainStatisticsListTests(PostgresDatabase database)
        {
            _database = database;
        }

        private string CreateDomain()
        {
            var domain = Guid.NewGuid().ToString("N") + ".org";
            using var connection = _database.ConnectionFactory.CreateConnection();
            // anna has rows for two item types, so her user row sums 15 items and 1500 bytes. The
            // other three users have one row each.
            foreach (var (user, type, count, size, duration) in new[]
            {
                ("anna", 1, 10, 1000, 2000), ("anna", 2, 5, 500, 1000), ("bert", 1, 1, 3000, 1000),
                ("carl", 1, 7, 100, 500), ("dora", 2, 2, 200, 500),
            })
            {
                connection.Execute("INSERT INTO DomainStatistics (Domain, UserId, ItemType, Count, Size, Duration, StatDate) VALUES (@domain, @user, @type, @count, @size, @duration, now())",
                    new { domain, user = user + "@" + domain, type, count, size, duration });
            }

            return domain;
        }

        [PostgresFact]
        public void Users_come_a_page_at_a_time_from_page_0_sorted_and_filtered()
        {
            var domain = CreateDomain();
            var repository = new DomainStatisticsRepositoryPostgre(_database.ConnectionFactory);

            // The arguments are page length 2, page 1 counted from 0, no filter, and Size
            // descending. By size the users run bert 3000, anna 1500, dora 200, carl 100, so the
            // second page holds dora and carl.
            var secondBySize = repository.Get(domain, 2, 1, null, "Size", "DESC");
            // bert's single item makes him the first by Count ascending.
            var firstByCount = repository.Get(domain, 1, 0, null, "Count", "ASC");
            // "A@" is expected to match "dora@" and "anna@" regardless of case, and TotalCount
            // counts only these two.
            var filtered = repository.Get(domain, 10, 0, "A@", null, null);

            Assert.Equal(new[] { "dora@" + domain, "carl@" + domain }, secondBySize.Items.Select(u => u.UserId));
            Assert.Equal(4, secondBySize.TotalCount);
            Assert.Equal(("bert@" + domain, 1L), (firstByCount.Items[0].UserId, firstByCount.Items[0].Count));
            Assert.Equal(new[] { ("dora@" + domain, 200L), ("anna@" + domain, 1500L) }, filtered.Items.Select(u => (u.UserId, u.Size)));
            Assert.Equal(2, filtered.TotalCount);
        }

        [PostgresFact]
        public void Domain_totals_are_summed_per_item_type_with_the_rate_over_the_migration_time()
        {
            var domain = CreateDomain();
            var repository = new DomainStatisticsRepositoryPostgre(_database.ConnectionFactory);

            var details = repository.GetProjectDetails(domain);
            var rates = repository.GetPerformanceStatsForDateRange(domain, 7);

            // Type 1 sums 10+1+7 = 18 items and 1000+3000+100 = 4100 bytes. Type 2 sums 5+2 = 7
            // items and 700 bytes. The durations add up to 5000.
            Assert.Equal(new[] { (1, 18L, 4100L), (2, 7L, 700L) }, details.Statistics.Select(s => (s.ItemType, s.Count, s.Size)));
            Assert.Equal(5000, details.Duration);
            // 25 items over 5000 of duration gives 5 per second, so the duration is read as
            // milliseconds. Likewise 4800 bytes / 5 s = 960 bytes per second.
            Assert.Equal(5.0, rates.AverageItemsSec, 3);
            Assert.Equal(960.0, rates.AverageBytesSec, 3);
        }
    }
}
