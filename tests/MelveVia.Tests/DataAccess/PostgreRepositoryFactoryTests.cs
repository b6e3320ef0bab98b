/*
 * Builds the engine's Postgre repositories through RepositoryFactoryPostgre on a server database
 * with no main schema. Each test that needs a global migration database creates one for a random
 * domain with GlobalMigrationPostgreDatabaseCreator. The factory then gets the server connection
 * string and that domain. One test checks argument validation without a server. The statistics
 * test creates its own tables in the fixture database.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using TotalStatistics = MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics;
using Dapper;
using Npgsql;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The engine's Postgre repositories (032 SqlDatabase), built by RepositoryFactoryPostgre the way
    // the worker and the services register it, against a global migration database that
    // GlobalMigrationPostgreDatabaseCreator sets up on the local server.
    public class PostgreRepositoryFactoryTests : IClassFixture<EmptyPostgresDatabase>
    {
        private readonly EmptyPostgresDatabase _database;
        private readonly RepositoryFactoryPostgre _factory = new RepositoryFactoryPostgre();

        public PostgreRepositoryFactoryTests(EmptyPostgresDatabase database)
        {
            _database = database;
        }

        // The domain name is mixed case: the creator and the factory both use its lower case.
        private string CreateGlobalDatabase(out string domain)
        {
            // Eight random hex characters keep the databases of different tests apart, and the
            // "Domain" prefix makes the name mixed case.
            domain = "Domain" + Guid.NewGuid().ToString("N").Substring(0, 8);
            GlobalMigrationPostgreDatabaseCreator.Create(_database.ConnectionString, domain);
            // Calling Create a second time checks that it accepts a domain whose database already
            // exists.
            GlobalMigrationPostgreDatabaseCreator.Create(_database.ConnectionString, domain);
            return new NpgsqlConnectionStringBuilder(_database.ConnectionString) { Database = domain.ToLower() }.ConnectionString;
        }

        /// <summary>
        /// Fills the fields an entry needs; "{}" is an empty JSON object for SourceIds.
        /// </summary>
        private static DomainFailedItemRetryEntry Item(Guid configurationId, string userId, string id, MessageType type) => new DomainFailedItemRetryEntry
        {
            ConfigurationId = configurationId, UserId = userId, Id = id, MigrationItemType = type,
            MigrationPlatformExport = MigrationPlatformExport.GoogleAppsMigration, UserExportName = userId + "@source", SourceIds = "{}",
        };

        [PostgresFact]
        public void FailedItemRetries_AreMergedPagedGroupedAndDeleted()
        {
            CreateGlobalDatabase(out string domain);
            var repository = _factory.BuildDomainFailedItemRetryRepository(_database.ConnectionString, domain);
            var configurationId = Guid.NewGuid();
            var other = Guid.NewGuid();

            // ann gets two Email items and one Contact item, and bob gets one Appointment item.
            // The item Id m1 appears for both users.
            repository.MergeItems(configurationId, new List<DomainFailedItemRetryEntry>
            {
                Item(configurationId, "ann", "m1", MessageType.Email), Item(configurationId, "ann", "m2", MessageType.Email),
                Item(configurationId, "ann", "c1", MessageType.Contact), Item(configurationId, "bob", "m1", MessageType.Appointment),
            });
            // A second configuration, whose row must survive the deletes made for the first.
            repository.MergeItems(other, new List<DomainFailedItemRetryEntry> { Item(other, "ann", "x", MessageType.Task) });
            // Merging an item again updates it instead of adding a second row.
            var again = Item(configurationId, "ann", "m1", MessageType.Email);
            again.SourceIds = "{\"a\":\"b\"}";
            repository.MergeItems(configurationId, new List<DomainFailedItemRetryEntry> { again });

            // The arguments are configuration, user, page counted from 0, and page size. Page 0 of
            // size 2 holds m1 and m2, and page 1 holds c1.
            var firstPage = repository.GetItems(configurationId, "ann", 0, 2);
            var secondPage = repository.GetItems(configurationId, "ann", 1, 2);
            Assert.Equal(new[] { "m1", "m2" }, firstPage.Select(c => c.Id));
            // The new SourceIds on m1 shows that the repeated merge changed the existing row.
            Assert.Equal("{\"a\":\"b\"}", firstPage[0].SourceIds);
            Assert.Equal(MessageType.Contact, Assert.Single(secondPage).MigrationItemType);
            // Both sides are sorted because the order of the returned types is not part of the
            // check.
            Assert.Equal(new[] { MessageType.Email, MessageType.Contact }.OrderBy(c => c), repository.GetFailedItemTypesForUser(configurationId, "ann").OrderBy(c => c));
            var byUser = repository.GetFailedItemTypesByUser(configurationId);
            Assert.Equal(new[] { "ann", "bob" }, byUser.Keys.OrderBy(c => c));
            Assert.Equal(MessageType.Appointment, Assert.Single(byUser["bob"]));

            // Deletes go by IdentityId, the row key, because item Ids such as m1 repeat across
            // users.
            repository.DeleteItems(firstPage.Select(c => c.IdentityId).ToList());
            Assert.Equal("c1", Assert.Single(repository.GetItems(configurationId, "ann", 0, 10)).Id);
            repository.DeleteItemsForUser(configurationId, "bob");
            Assert.Empty(repository.GetItems(configurationId, "bob", 0, 10));
            repository.DeleteItemsForConfiguration(configurationId);
            Assert.Empty(repository.GetFailedItemTypesByUser(configurationId));
            Assert.Single(repository.GetItems(other, "ann", 0, 10));
        }

        // The checks run before any connection is made.
        [Fact]
        public void Repositories_refuse_what_their_functions_cannot_take()
        {
            // This connection string is never used to connect, so the test needs no server.
            const string server = "Host=127.0.0.1;Username=nobody;Database=unused";
            // An empty domain is refused when the repository is built.
            Assert.ThrowsAny<ArgumentException>(() => _factory.BuildDomainFailedItemRetryRepository(server, ""));
            Assert.ThrowsAny<ArgumentException>(() => _factory.BuildIInternalDocumentMappingRepository(server, ""));
            var failedItems = _factory.BuildDomainFailedItemRetryRepository(server, "Domain");
            // A negative page number is refused.
            Assert.ThrowsAny<ArgumentException>(() => failedItems.GetItems(Guid.NewGuid(), "ann", -1, 10));
            // An empty configuration id is refused even when the list is empty.
            Assert.ThrowsAny<ArgumentException>(() => failedItems.MergeItems(Guid.Empty, new List<DomainFailedItemRetryEntry>()));
            // An empty array of conditions is refused.
            Assert.ThrowsAny<ArgumentException>(() => _factory.BuildIInternalDocumentMappingRepository(server, "Domain").TryFindExistingMigratedDocument(Array.Empty<string>()));
        }

        [PostgresFact]
        public void DocumentMappings_AreFoundByConditionDeduplicatedAndCounted()
        {
            string connectionString = CreateGlobalDatabase(out string domain);
            // The rows as the engine's data access writes them.
            var start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // doc1 appears twice for ann with different timestamps, and once for bob.
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Execute(@"INSERT INTO ""InternalDocumentRecord"" (""Id"", ""UserId"", ""SourceId"", ""DestinationId"", ""MimeType"", ""OriginalLocationHash"", ""Timestamp"")
                    VALUES (@Id, @UserId, @SourceId, @DestinationId, 'text/plain', 'hash-' || @SourceId, @Timestamp)", new[]
                {
                    new { Id = "r1", UserId = "ann@dest", SourceId = "doc1", DestinationId = "old", Timestamp = start },
                    new { Id = "r2", UserId = "ann@dest", SourceId = "doc1", DestinationId = "new", Timestamp = start.AddMinutes(5) },
                    new { Id = "r3", UserId = "ann@dest", SourceId = "doc2", DestinationId = "d2", Timestamp = start },
                    new { Id = "r4", UserId = "bob@dest", SourceId = "doc1", DestinationId = "b1", Timestamp = start },
                });
            }

            var repository = _factory.BuildIInternalDocumentMappingRepository(_database.ConnectionString, domain);

            // Each condition has the form "Column=value". hash-doc1 matches ann's two doc1 rows
            // and bob's row. The ids are sorted because the order is not checked.
            Assert.Equal(new[] { "r1", "r2", "r4" }, repository.TryFindExistingMigratedDocument(new[] { "OriginalLocationHash=hash-doc1" }).Select(c => c.Id).OrderBy(c => c));
            // A second condition narrows the result to rows that match both, leaving only bob's
            // record.
            Assert.Equal("r4", Assert.Single(repository.TryFindExistingMigratedDocument(new[] { "OriginalLocationHash=hash-doc1", "UserId=bob@dest" })).Id);
            // Of ann's two doc1 records only the one five minutes later, with destination "new",
            // is kept. Her doc2 record follows it.
            Assert.Equal(new[] { "new", "d2" }, repository.GetDeduplicatedRecordsForUserStreamed("ann@dest").Select(c => c.DestinationId));
            // The count includes both of ann's doc1 records, so it is 3 rather than the
            // deduplicated 2.
            Assert.Equal(3, repository.CountDocumentMappingsForUser("ann@dest"));
            Assert.Equal(4, repository.GetOffice365MappingRowsStreamed().Count());
            Assert.Contains(repository.GetDocumentMappings(), c => c.SourceId == "doc2" && c.DestinationId == "d2");
        }

        /// <summary>
        /// Runs in the fixture database itself, and needs no global migration database.
        /// </summary>
        [PostgresFact]
        public void TotalStatistics_AreRecalculatedFromTheUserStatistics()
        {
            // The configuration database's UserStatistics and TotalStatistics tables, with the counter
            // columns the engine's data access gives them.
            var counters = typeof(TotalStatistics).GetProperties()
                .Where(c => c.GetCustomAttributes(typeof(MelveVia.Migrate.Migration.Core.Attributes.StatisticsCounterAttribute), false).Length > 0)
                .Select(c => $"\"{c.Name}\" {(c.PropertyType == typeof(long) ? "bigint" : "int")}");
            // ann's SizeExported of 5,000,000,000 is above the int range, so the total must be
            // summed as bigint to reach 5,000,000,001.
            _database.Execute($"CREATE TABLE \"UserStatistics\" (\"UserId\" text PRIMARY KEY, {string.Join(", ", counters)});" +
                              $"CREATE TABLE \"TotalStatistics\" (\"Id\" text PRIMARY KEY, {string.Join(", ", counters)});" +
                              "INSERT INTO \"UserStatistics\" (\"UserId\", \"EmailExportSuccess\", \"EmailImportFailure\", \"SizeExported\") VALUES ('ann', 3, 1, 5000000000);" +
                              "INSERT INTO \"UserStatistics\" (\"UserId\", \"EmailExportSuccess\", \"ContactImportSuccess\", \"SizeExported\") VALUES ('bob', 4, 2, 1);");

            var repository = _factory.BuildTotalStatisticsRepository(_database.ConnectionString);
            // A second recalculation must give the same result: QuerySingle would throw on a
            // second row, and a doubled count would give 14 instead of 7.
            repository.RecalculateTotalStatistics(null);
            repository.RecalculateTotalStatistics(null);

            using var connection = new NpgsqlConnection(_database.ConnectionString);
            // The totals row is keyed by the empty Guid written as a string.
            var totals = connection.QuerySingle<TotalStatistics>(@"SELECT * FROM ""TotalStatistics"" WHERE ""Id"" = @Id", new { Id = Guid.Empty.ToString() });
            // 3 + 4 = 7. TaskExportSuccess is set in neither row, and the expected 0 means unset
            // columns count as zero.
            Assert.Equal(7, totals.EmailExportSuccess);
            Assert.Equal(1, totals.EmailImportFailure);
            Assert.Equal(2, totals.ContactImportSuccess);
            Assert.Equal(0, totals.TaskExportSuccess);
            Assert.Equal(5_000_000_001L, totals.SizeExported);
        }
    }
}
