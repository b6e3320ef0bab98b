/*
 * Checks ProjectConnectionRepositoryPostgre and ConfigurationRepositoryPostgre on projects built
 * directly with SQL. These cover the project list and its filters, the batch overview for one
 * project, and copies of a batch. CreateProjects makes a fresh customer for each test, so every
 * query is scoped to rows no other test can see. Batches are added through
 * ConfigurationRepositoryPostgre.Insert, and the copies' items are read back through
 * MigrationItemRepositoryPostgre.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The project list (ConnectionsProjectHelper) with its incomplete/archived filters, a project's
    // batch overview (ConnectionBatchesHelper) and the copy of a batch (ConfigurationHelper,
    // ConnectionBatchesHelper).
    public class ProjectListTests : IClassFixture<PostgresDatabase>
    {
        private readonly PostgresDatabase _database;

        public ProjectListTests(PostgresDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Creates one source and one destination connection and three projects: complete and
        /// archived each with the full pair, and incomplete with only the source.
        /// </summary>
        private (Guid Customer, Guid Complete, Guid Archived, Guid Incomplete, int Source, int Destination) CreateProjects()
        {
            var customer = Guid.NewGuid();
            using var connection = _database.ConnectionFactory.CreateConnection();
            // Name and Domain both take the given name, so "src.org" and "dst.org" are what the
            // overview later reports as connection names.
            int Connection(string name, PlatformConnectionType type) => connection.ExecuteScalar<int>(
                "INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType) VALUES (@customer, @name, @name, 1, @type) RETURNING Id",
                new { customer, name, type = (int)type });
            // Every project gets exactly one ProjectConnections row, and a null connection id is
            // allowed on either side.
            Guid Project(string name, bool archived, bool incomplete, int? source, int? destination)
            {
                var id = Guid.NewGuid();
                connection.Execute("INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy, IsArchived, IncompleteConnections) VALUES (@id, @customer, @name, @customer, @archived, @incomplete)",
                    new { id, customer, name, archived, incomplete });
                connection.Execute("INSERT INTO ProjectConnections (ProjectId, SourceConnectionId, DestinationConnectionId, CreatedBy) VALUES (@id, @source, @destination, @customer)",
                    new { id, source, destination, customer });
                return id;
            }

            var source = Connection("src.org", PlatformConnectionType.Source);
            var destination = Connection("dst.org", PlatformConnectionType.Destination);
            // The leading letters A, B and C match the expected list order: archived, complete,
            // incomplete.
            return (customer, Project("B complete", false, false, source, destination), Project("A archived", true, false, source, destination),
                Project("C incomplete", false, true, source, null), source, destination);
        }

        [PostgresFact]
        public void Project_list_filters_by_incomplete_and_archived_and_gives_each_project_its_connection_pairs()
        {
            var (customer, complete, archived, incomplete, source, _) = CreateProjects();
            var repository = new ProjectConnectionRepositoryPostgre(_database.ConnectionFactory);

            // With no flags given, archived and incomplete projects are listed too.
            var all = repository.GetProjectConnectionSummaries(customer).ToList();
            // Excluding both incomplete and archived projects leaves only the complete one.
            var active = repository.GetProjectConnectionSummaries(customer, false, false).ToList();
            // Asking for incomplete projects gives only the project without a destination.
            var unfinished = repository.GetProjectConnectionSummaries(customer, true).ToList();

            Assert.Equal(new[] { archived, complete, incomplete }, all.Select(p => p.ProjectId));
            Assert.Equal(new[] { complete }, active.Select(p => p.ProjectId));
            // The pair has its source, and its missing destination is null rather than an empty
            // object.
            var pair = Assert.Single(Assert.Single(unfinished).Connections);
            Assert.Equal(source, pair.SourceConnection?.Id);
            Assert.Null(pair.DestinationConnection);
            // An unknown customer gets an empty list.
            Assert.Empty(repository.GetProjectConnectionSummaries(Guid.NewGuid()));
        }

        [PostgresFact]
        public void Batch_overview_gives_one_row_a_batch_and_an_empty_row_for_a_pair_without_batches()
        {
            var (customer, complete, _, _, source, destination) = CreateProjects();
            var configurations = new ConfigurationRepositoryPostgre(_database.ConnectionFactory);
            var overview = new ProjectConnectionRepositoryPostgre(_database.ConnectionFactory);

            // Before any batch exists the pair still gives one row, with an empty ConfigurationId.
            var before = Assert.Single(overview.GetProjectConnectionOverviewData(complete, customer));
            configurations.Insert(new ConfigurationEntry { Id = Guid.NewGuid(), ProjectId = complete, Name = "Wave 1", SourceConnectionId = source, DestinationConnectionId = destination }, customer);
            // After the insert there is still one row, so the batch row takes the empty row's
            // place rather than being added beside it.
            var after = Assert.Single(overview.GetProjectConnectionOverviewData(complete, customer));

            Assert.Equal(Guid.Empty, before.ConfigurationId);
            Assert.Equal(("Wave 1", "src.org", "dst.org"), (after.BatchName, after.SourceName, after.DestinationName));
            // Another customer sees no rows for the project.
            Assert.Empty(overview.GetProjectConnectionOverviewData(complete, Guid.NewGuid()));
        }

        [PostgresFact]
        public void A_copied_batch_takes_all_its_items_or_only_the_chosen_ones_under_its_new_name()
        {
            var (customer, complete, _, _, source, destination) = CreateProjects();
            var configurations = new ConfigurationRepositoryPostgre(_database.ConnectionFactory);
            var original = Guid.NewGuid();
            configurations.Insert(new ConfigurationEntry { Id = original, ProjectId = complete, Name = "Wave 1", Configuration = "<config/>", SourceConnectionId = source, DestinationConnectionId = destination }, customer);
            int[] items;
            using (var connection = _database.ConnectionFactory.CreateConnection())
            {
                items = new[] { "a", "b", "c" }.Select(name => connection.ExecuteScalar<int>(
                    "INSERT INTO MigrationItems (ConfigurationId, ImportName) VALUES (@original, @name) RETURNING Id", new { original, name })).ToArray();
            }

            // true copies the items, and "x, y" becomes the new batch's tags.
            var full = configurations.CopyBatchConfiguration(original, "Wave 2", true, "x, y", customer);
            // false copies the configuration without items, and the null tags are left unchecked.
            var empty = configurations.CopyBatchConfiguration(original, "Wave 3", false, null, customer);
            // The ids are passed as c then a, yet the copy is read back as a, c.
            var chosen = configurations.CopyMigrationItemsToNewBatchConfiguration(original, [items[2], items[0]], "Wave 4", 1, customer, null);

            var itemRepository = new MigrationItemRepositoryPostgre(_database.ConnectionFactory);
            Assert.Equal(new[] { "a", "b", "c" }, itemRepository.GetByConfigurationId(full).Select(i => i.ImportName));
            Assert.Empty(itemRepository.GetByConfigurationId(empty));
            Assert.Equal(new[] { "a", "c" }, itemRepository.GetByConfigurationId(chosen).Select(i => i.ImportName));
            Assert.Equal(("Wave 2", "<config/>", "x, y"), (configurations.GetById(full)?.Name, configurations.GetById(full)?.Configuration, configurations.GetConfigurationTags(full)));
            // "wave 4" in lower case still finds "Wave 4", so the name check ignores case.
            Assert.True(configurations.CheckIfConfigurationNameExistsForProject(complete, "wave 4"));
            // The original keeps its three items after all three copies.
            Assert.Equal(3, itemRepository.GetIds(original, null).Count());
        }
    }
}
