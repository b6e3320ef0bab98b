/*
 * Tests how an ended run is archived, using a PostgreSQL database created fresh for each test
 * instance and named by a new GUID. The constructor fills it with what the engine would have
 * written: two users' statistics, one parallel statistic and five history items. The test then
 * registers an archive for the batch, aggregates the run's domain statistics and reads both back.
 * Dispose drops the database, after releasing the connections that would otherwise hold it open.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using Npgsql;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The primary archives an ended run from what the engine wrote into the batch's database (its
    // own tables, as DbAccessFactory makes them on PostgreSQL): the items' statistics with their
    // totals, their parallel parts, and the migrated items as the import domain's statistics.
    public class RunArchiveTests : IClassFixture<PostgresDatabase>, IDisposable
    {
        private readonly PostgresDatabase _database;
        /// <summary>
        /// The same GUID serves as the database name, the application name and the archive's
        /// ConfigurationId, which Guid.Parse reads back from it.
        /// </summary>
        private readonly string _batchId = Guid.NewGuid().ToString();
        private readonly Configuration _batch;
        private readonly DateTime _start = DateTime.UtcNow.AddMinutes(-5);

        public RunArchiveTests(PostgresDatabase database)
        {
            _database = database;
            // Without a connection factory nothing is created and _batch stays null, which makes
            // Dispose skip its cleanup.
            if (database.ConnectionFactory == null)
            {
                return;
            }

            // The name is quoted because a GUID contains hyphens, which an unquoted PostgreSQL
            // identifier cannot hold.
            database.Execute($"CREATE DATABASE \"{_batchId}\"");
            // Same server and credentials as the fixture; only the database is switched to the new
            // one.
            _batch = new Configuration
            {
                ApplicationName = _batchId, SqlConnectionString = new NpgsqlConnectionStringBuilder(database.ConnectionString) { Database = _batchId }.ConnectionString,
                DatabaseProvider = DatabaseProvider.Postgre, MultiServerMigration = true
            };
            var users = DbAccessFactory.Create(_batch, typeof(UserStatistics), forceNonLocal: true);
            // These two rows give the totals checked later: SizeImported 300 + 50 = 350,
            // EmailImportSuccess 3 + 1 = 4, and one Success and one Failed for Completed and
            // Failed.
            users.Save(new UserStatistics { UserId = "anna@dst.org", UserExportName = "anna@src.org", State = MigrationState.Success, EmailImportSuccess = 3, SizeImported = 300 }, true);
            users.Save(new UserStatistics { UserId = "bert@dst.org", UserExportName = "bert@src.org", State = MigrationState.Failed, EmailImportSuccess = 1, EmailImportFailure = 2, SizeImported = 50 }, true);
            DbAccessFactory.Create(_batch, typeof(ParallelStatistics), forceNonLocal: true)
                .Save(new ParallelStatistics { Id = "1", UserId = "anna@dst.org", ParallelMigrationType = ParallelMigrationType.Documents, State = MigrationState.Success, SizeImported = 20 }, true);
            // Each tuple holds an item id, user, type, size and an offset in seconds from _start.
            // Item 5 lies 60 seconds before the run began, so the aggregation leaves it out.
            foreach (var (id, userId, type, size, seconds) in new[] { ("1", "anna@dst.org", MessageType.Mail, 100, 0), ("2", "anna@dst.org", MessageType.Mail, 200, 4), ("3", "anna@dst.org", MessageType.Contact, 5, 1), ("4", "bert@dst.org", MessageType.Mail, 50, 2), ("5", "bert@dst.org", MessageType.Mail, 9, -60) })
            {
                // ItemType is stored as the enum's integer, which shows up as 0 for mail and 2 for
                // contacts in the expected strings below.
                new PersistentHistoryItem(_batch, userId, id) { ConfigurationId = _batchId, ItemType = (int)type, Size = size, Time = _start.AddSeconds(seconds) }.Save(true);
            }
        }

        [PostgresFact]
        public void An_ended_runs_statistics_become_its_archive_and_its_migrated_items_the_domains_statistics()
        {
            var archives = new ArchiveStatisticMigrationRepositoryPostgre(_database.ConnectionFactory);
            var archiveId = archives.AddArchive(new ArchiveEntry { ConfigurationId = Guid.Parse(_batchId), StartDate = _start, CompletedDate = DateTime.UtcNow, SourcePlatform = "Imap", DestinationPlatform = "Azure" });
            // Aggregates the batch's items that fall between _start and now into DomainStatistics
            // under the domain "dst.org".
            new StatisticsAggregatorRepositoryPostgre(_database.ConnectionFactory).AddRunStatistics("dst.org", _batchId, _start, DateTime.UtcNow);

            // Reads the archived run sorted by UserId ascending, so anna comes before bert.
            var run = archives.GetArchiveMigration(archiveId, 10, 1, "UserId", SortDirection.Asc, null, null);
            Assert.Equal(["anna@dst.org", "bert@dst.org"], run.Items.Select(i => i.UserId));
            Assert.Equal([MigrationState.Success, MigrationState.Failed], run.Items.Select(i => i.State));
            Assert.Equal((1, 1), (run.Completed, run.Failed));
            Assert.Equal(350, run.TotalStatistic!.SizeImported);
            Assert.Equal(4, run.TotalStatistic.EmailImportSuccess);
            // Only anna has a parallel statistic, and it keeps its Documents type in the archive.
            Assert.Equal(ParallelMigrationType.Documents, Assert.Single(archives.GetParallelStatistics(archiveId, ["anna@dst.org"])).ParallelMigrationType);
            // Each expected string is UserId, ItemType, Count, Size and Duration. Anna's two mails
            // at 0 and 4 seconds give Count 2, Size 300 and 4000, the span between their times in
            // milliseconds. A single item gives a duration of 0.
            using var connection = _database.ConnectionFactory.CreateConnection();
            // Bert's earlier item belongs to an older run.
            Assert.Equal(["anna@dst.org 0 2 300 4000", "anna@dst.org 2 1 5 0", "bert@dst.org 0 1 50 0"], connection.Query<string>(
                "SELECT UserId || ' ' || ItemType || ' ' || Count || ' ' || Size || ' ' || Duration FROM DomainStatistics WHERE Domain = 'dst.org' ORDER BY UserId, ItemType"));
        }

        /// <summary>
        /// Runs after every test in this class, because xUnit disposes each test class instance.
        /// </summary>
        public void Dispose()
        {
            if (_batch != null)
            {
                DbAccessFactory.PurgeMappedKeys();
                // Closes pooled connections to the batch database; FORCE then ends any that are
                // still open, so the drop is not refused.
                NpgsqlConnection.ClearAllPools();
                _database.Execute($"DROP DATABASE IF EXISTS \"{_batchId}\" WITH (FORCE)");
            }
        }
    }
}
