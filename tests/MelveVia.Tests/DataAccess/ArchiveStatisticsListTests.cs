/*
 * Creates an archive of five user rows, one of them with an extra source-account row, and pages,
 * sorts and filters it through GetArchiveMigration. Each test creates its own archive through
 * CreateArchive and passes its id, so the tests do not see each other's rows.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.PostgreRepositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The web API's archived-run view (StatisticsHelper.GetStatisticsArchive) pages, sorts and
    // filters an archived run's items through GetArchiveMigration.
    public class ArchiveStatisticsListTests : IClassFixture<PostgresDatabase>
    {
        private readonly PostgresDatabase _database;
        /// <summary>
        /// Built once per test instance over the fixture's connection factory.
        /// </summary>
        private readonly ArchiveStatisticMigrationRepositoryPostgre _repository;

        public ArchiveStatisticsListTests(PostgresDatabase database)
        {
            _database = database;
            _repository = new ArchiveStatisticMigrationRepositoryPostgre(database.ConnectionFactory);
        }

        // Five items: import name, export name, state, imported bytes.
        private int CreateArchive()
        {
            // A fresh configuration id for each archive, so repeated calls make separate archives.
            var configurationId = Guid.NewGuid();
            using var connection = _database.ConnectionFactory.CreateConnection();
            // The generated archive id, which every insert below and every query in the tests use.
            var archiveId = Dapper.SqlMapper.ExecuteScalar<int>(connection,
                "INSERT INTO Archives (ConfigurationId, StartDate) VALUES (@configurationId, now()) RETURNING Id", new { configurationId });
            // States give two Success, two Failed and one InProgress. Only the fifth export name
            // lacks "src.org", and the sizes 500, 100, 300, 400, 200 give a strict size order.
            var items = new[]
            {
                ("anna@dst.org", "anna@src.org", MigrationState.Success, 500),
                ("bert@dst.org", "bert@src.org", MigrationState.Failed, 100),
                ("carl@dst.org", "carl@src.org", MigrationState.Success, 300),
                ("dora@dst.org", "dora@src.org", MigrationState.Failed, 400),
                ("emil@dst.org", "emil@other.org", MigrationState.InProgress, 200),
            };
            foreach (var (userId, exportName, state, size) in items)
            {
                Dapper.SqlMapper.Execute(connection,
                    "INSERT INTO ArchiveUserStatistics (ArchiveId, UserId, UserExportName, State, SizeImported) VALUES (@archiveId, @userId, @exportName, @state, @size)",
                    new { archiveId, userId, exportName, state = (int)state, size });
            }

            // An extra source account for the third item, linked by the same UserId, which the
            // paging test expects in MultipleSourceAccountDetails.
            Dapper.SqlMapper.Execute(connection,
                "INSERT INTO ArchiveMultipleSourceStatistics (ArchiveId, UserId, UserExportName, SizeImported) VALUES (@archiveId, 'carl@dst.org', 'carl2@src.org', 7)",
                new { archiveId });
            return archiveId;
        }

        [PostgresFact]
        public void Gives_the_requested_page_in_the_requested_order_with_the_run_counts()
        {
            var archiveId = CreateArchive();

            // Page size 2 and page 2: the sizes in descending order are 500, 400, 300, 200, 100,
            // so the second page holds 300 and 200.
            var page = _repository.GetArchiveMigration(archiveId, 2, 2, "SizeImported", SortDirection.Desc, null, null);

            Assert.Equal(new[] { "carl@dst.org", "emil@dst.org" }, page.Items.Select(i => i.UserId));
            Assert.Equal(5, page.Total);
            Assert.Equal(5, page.TotalFiltered);
            // Completed counts the Success rows and Failed the Failed rows, so the InProgress row
            // is in neither.
            Assert.Equal(2, page.Completed);
            Assert.Equal(2, page.Failed);
            Assert.Equal(archiveId, page.Archive.Id);
            // Only the third item carries its extra source account; the item next to it has an
            // empty list.
            Assert.Equal("carl2@src.org", Assert.Single(page.Items[0].MultipleSourceAccountDetails).UserExportName);
            Assert.Empty(page.Items[1].MultipleSourceAccountDetails);
        }

        [PostgresFact]
        public void Filters_by_text_in_either_name_and_by_state_and_counts_the_matches_over_all_pages()
        {
            var archiveId = CreateArchive();

            // "SRC.org" matches the lowercase export names, so matching ignores case. Four items
            // match, and the Failed filter leaves two, while Total still counts all five.
            var bySource = _repository.GetArchiveMigration(archiveId, 10, 1, null, SortDirection.Unspecified, "SRC.org", [MigrationState.Failed]);
            // "other" appears only in the fifth item's export name, so a page of size 1 holds just
            // that item.
            var byText = _repository.GetArchiveMigration(archiveId, 1, 1, "ExportName", SortDirection.Asc, "other", null);
            // A percent sign is text to look for, not a wildcard.
            var literal = _repository.GetArchiveMigration(archiveId, 10, 1, null, SortDirection.Unspecified, "%", null);

            Assert.Equal(new[] { "bert@dst.org", "dora@dst.org" }, bySource.Items.Select(i => i.UserId));
            Assert.Equal(2, bySource.TotalFiltered);
            Assert.Equal(5, bySource.Total);
            Assert.Equal("emil@dst.org", Assert.Single(byText.Items).UserId);
            // No name contains a percent sign, so the literal search matches nothing.
            Assert.Empty(literal.Items);
        }

        [PostgresFact]
        public void Sorts_by_import_name_when_the_sort_column_is_not_one_of_the_item_fields()
        {
            var archiveId = CreateArchive();

            // This sort text is not an item field, so the order falls back to import name,
            // descending here: the first three of the five are the fifth, fourth and third items.
            var page = _repository.GetArchiveMigration(archiveId, 3, 1, "SizeImported; DROP TABLE Archives", SortDirection.Desc, null, null);

            Assert.Equal(new[] { "emil@dst.org", "dora@dst.org", "carl@dst.org" }, page.Items.Select(i => i.UserId));
            // The archive row can still be read after the call with that sort text.
            Assert.NotNull(_repository.GetArchiveById(archiveId));
        }
    }
}
