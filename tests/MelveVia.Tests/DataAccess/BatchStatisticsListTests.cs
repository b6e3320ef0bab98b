/*
 * Builds a separate PostgreSQL database for one batch and checks
 * StatisticMigrationRepositoryPostgre against it. The database is named after a random batch id,
 * and its UserStatistics and ParallelStatistics tables hold four users and three parallel parts.
 * The constructor creates and fills this database and Dispose drops it. xUnit builds a new
 * instance for each test, so every test reads the same fresh rows. Without a configured server the
 * fixture has no connection factory, so both setup and teardown do nothing.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using Npgsql;
using ObbeNo.DataAccess.PostgreRepositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The progress page and the restarts (ConnectionBatchesProgressHelper) read the running batch's
    // statistics from the batch's own database, where the engine keeps its "UserStatistics" and
    // "ParallelStatistics" tables.
    public class BatchStatisticsListTests : IClassFixture<PostgresDatabase>, IDisposable
    {
        private readonly PostgresDatabase _database;
        /// <summary>
        /// A new Guid for each instance gives each test its own batch database. The hyphens in it
        /// are why the name is quoted in every statement.
        /// </summary>
        private readonly string _batchId = Guid.NewGuid().ToString();
        private readonly string _batchConnectionString;

        public BatchStatisticsListTests(PostgresDatabase database)
        {
            _database = database;
            // A null factory means no server is configured, and the PostgresFact tests are
            // skipped. _batchConnectionString then stays null, which is what Dispose checks.
            if (database.ConnectionFactory == null)
            {
                return;
            }

            PostgresDatabase.Execute(database.ConnectionString, $"CREATE DATABASE \"{_batchId}\"");
            _batchConnectionString = new NpgsqlConnectionStringBuilder(database.ConnectionString) { Database = _batchId }.ConnectionString;
            // The State column holds 4 for anna, 5 for bert and carl, and 1 for dora. The
            // assertions below expect 4 to read as MigrationState.Success and the two 5 rows to be
            // the failed ones.
            PostgresDatabase.Execute(_batchConnectionString, @"
CREATE TABLE ""UserStatistics"" (""UserId"" text PRIMARY KEY, ""UserExportName"" text, ""State"" integer, ""Status"" text,
    ""TotalExportSuccess"" integer, ""TotalExportFailure"" integer, ""TotalImportSuccess"" integer, ""TotalImportFailure"" integer, ""SizeImported"" bigint);
CREATE TABLE ""ParallelStatistics"" (""Id"" text PRIMARY KEY, ""UserId"" text, ""SizeImported"" bigint, ""State"" integer, ""Status"" text,
    ""ParallelMigrationType"" integer, ""TypesToMigrate"" text);
INSERT INTO ""UserStatistics"" VALUES
    ('anna@dst.org', 'anna@src.org', 4, 'Done', 10, 0, 10, 0, 500),
    ('bert@dst.org', 'bert@src.org', 5, 'Error', 3, 2, 3, 2, 100),
    ('carl@dst.org', 'carl@src.org', 5, 'Error', 1, 1, 1, 1, 300),
    ('dora@dst.org', 'dora@src.org', 1, 'Running', 4, 0, 2, 0, 400);
INSERT INTO ""ParallelStatistics"" VALUES
    ('1', 'anna@dst.org', 5, 4, 'Done', 1, 'Documents'),
    ('2', 'anna@dst.org', 6, 5, 'Error', 2, 'Mail'),
    ('3', 'bert@dst.org', 7, 5, 'Error', 1, 'Documents');");
        }

        [PostgresFact]
        public void Pages_sorts_and_filters_the_items_of_the_running_batch()
        {
            var repository = new StatisticMigrationRepositoryPostgre(_database.ConnectionFactory);

            // The arguments are page length, then a page number that starts at 1. A length of
            // int.MaxValue puts every user on page 1, in UserId order.
            var all = repository.GetMigrationItemsStatistics(_batchId, int.MaxValue, 1, string.Empty, SortDirection.Unspecified, null, null);
            // Length 1, page 2, failed users only, largest SizeImported first: carl (300) fills
            // page 1, so page 2 holds bert (100).
            var failedBySize = repository.GetMigrationItemsStatistics(_batchId, 1, 2, "SizeImported", SortDirection.Desc, null, [MigrationState.Failed]);
            // Null length and page turn paging off, and the search text "dora" matches one user.
            var unpaged = repository.GetMigrationItemsStatistics(_batchId, null, null, string.Empty, SortDirection.Unspecified, "dora", null);

            Assert.Equal(new[] { "anna@dst.org", "bert@dst.org", "carl@dst.org", "dora@dst.org" }, all.Items.Select(i => i.UserId));
            Assert.Equal(MigrationState.Success, all.Items[0].State);
            Assert.Equal("bert@dst.org", Assert.Single(failedBySize.Items).UserId);
            // TotalFiltered counts both failed users, while Total counts all four rows whatever
            // the filter.
            Assert.Equal(2, failedBySize.TotalFiltered);
            Assert.Equal(4, failedBySize.Total);
            Assert.Equal("dora@dst.org", Assert.Single(unpaged.Items).UserId);
            // The upper-cased batch id must still reach the same database, where bert and carl are
            // the two failed users.
            Assert.Equal(2, repository.GetFailedUsersCount(_batchId.ToUpperInvariant()));
        }

        [PostgresFact]
        public void Finds_the_parallel_parts_by_item_and_by_state()
        {
            var repository = new StatisticMigrationRepositoryPostgre(_database.ConnectionFactory);

            // anna's rows have types 1 and 2, which the assertion expects to read as Documents and
            // AllExceptDocuments, in Id order.
            var annasParts = repository.GetParallelStatistics(_batchId, ["anna@dst.org"]).ToList();
            // Only parts 2 (anna) and 3 (bert) have State 5.
            var failedParts = repository.GetParallelStatisticsByStates(_batchId, [MigrationState.Failed]).ToList();

            Assert.Equal(new[] { ParallelMigrationType.Documents, ParallelMigrationType.AllExceptDocuments }, annasParts.Select(p => p.ParallelMigrationType));
            Assert.Equal(new[] { ("anna@dst.org", ParallelMigrationType.AllExceptDocuments), ("bert@dst.org", ParallelMigrationType.Documents) },
                failedParts.Select(p => (p.UserId, p.ParallelMigrationType)));
            // An unknown user yields null rather than an exception.
            Assert.Null(repository.GetUserStatisticEntry(_batchId, "nobody@dst.org"));
        }

        public void Dispose()
        {
            if (_batchConnectionString != null)
            {
                // Clearing the pools closes idle pooled connections to the batch database. FORCE
                // ends any sessions that are still open, so the drop is not refused.
                NpgsqlConnection.ClearAllPools();
                PostgresDatabase.Execute(_database.ConnectionString, $"DROP DATABASE IF EXISTS \"{_batchId}\" WITH (FORCE)");
            }
        }
    }
}
