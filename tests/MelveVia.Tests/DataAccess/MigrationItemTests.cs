/*
 * Checks MigrationItemRepositoryPostgre on items created directly with SQL. It covers id lookups
 * filtered by type, flag and search text, lookups limited to one batch, and the backfill that
 * encrypts plain-text passwords. Each call to CreateBatch makes a fresh project, configuration and
 * set of items, so tests sharing the fixture database do not see one another's items.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // A batch's migration items: the "select all filtered" list (BatchMigrationItemsHelper), the
    // run queue's scoped lookups (MigrationItemScopeResolver) and the web API's start-up backfill
    // that encrypts passwords still stored in plain text (MigrationItemPasswordBackfill).
    public class MigrationItemTests : IClassFixture<PostgresDatabase>
    {
        private readonly PostgresDatabase _database;
        private readonly MigrationItemRepositoryPostgre _repository;

        public MigrationItemTests(PostgresDatabase database)
        {
            _database = database;
            _repository = new MigrationItemRepositoryPostgre(database.ConnectionFactory);
        }

        /// <summary>
        /// The project and the configuration reuse the batch Guid as their ids. The ids come back
        /// in insertion order, which the assertions index into.
        /// </summary>
        private (Guid Batch, int[] Ids) CreateBatch(params (string Export, UserType Type, bool Migrate, string Password)[] items)
        {
            var batch = Guid.NewGuid();
            using var connection = _database.ConnectionFactory.CreateConnection();
            connection.Execute("INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy) VALUES (@batch, @batch, 'p', @batch)", new { batch });
            connection.Execute("INSERT INTO Configurations (Id, ProjectId, Name, CreatedBy) VALUES (@batch, @batch, 'b', @batch)", new { batch });
            var ids = items.Select(i => connection.ExecuteScalar<int>(@"
INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName, ExportType, Migrate, Password)
VALUES (@batch, @Export, @Export, @Type, @Migrate, @Password) RETURNING Id", new { batch, i.Export, Type = (int)i.Type, i.Migrate, i.Password })).ToArray();
            return (batch, ids);
        }

        [PostgresFact]
        public void Filtered_ids_match_text_types_and_flags_and_ignore_the_page()
        {
            var (batch, ids) = CreateBatch(
                ("anna@src.org", UserType.User, true, null),
                ("Sales_100%", UserType.Group, true, null),
                ("bert@src.org", UserType.User, false, null),
                ("room-1@src.org", UserType.Resource, true, null));
            var (_, otherIds) = CreateBatch(("anna@src.org", UserType.User, true, null));

            // A page of length 1 is set, yet both users come back, because GetIds ignores paging.
            var users = _repository.GetIds(batch, new MigrationItemsFilter { PageStart = 0, PageLength = 1, ExportUserTypes = [UserType.User] });
            // bert is excluded by Migrate = false, and Sales_100% because it lacks "src". The
            // upper-case "SRC" still matches the other two.
            var migrated = _repository.GetIds(batch, new MigrationItemsFilter { Migrate = true, SearchText = "SRC" });
            var literal = _repository.GetIds(batch, new MigrationItemsFilter { SearchText = "_100%" });

            Assert.Equal(new[] { ids[0], ids[2] }, users);
            Assert.Equal(new[] { ids[0], ids[3] }, migrated);
            Assert.Equal(new[] { ids[1] }, literal);
            // A null filter returns every id of the batch, in insertion order.
            Assert.Equal(ids, _repository.GetIds(batch, null));
            // Ids of another batch are not found through this one.
            Assert.Equal(new[] { ids[1] }, _repository.GetRefsByIds(batch, [ids[1], otherIds[0]]).Select(r => r.Id));
        }

        [PostgresFact]
        public void Backfill_encrypts_only_the_plain_text_passwords_and_reads_give_them_back_in_plain_text()
        {
            // This first call encrypts any plain-text passwords that other tests left in the
            // shared database. The count below then sees only this batch's item.
            _repository.EncryptPlaintextPasswords();
            var (batch, ids) = CreateBatch(("anna@src.org", UserType.User, true, "secret-1"), ("bert@src.org", UserType.User, true, null));

            // The null password is not counted. The second call returns 0 because the password
            // stored by the first call is no longer taken as plain text.
            Assert.Equal(1, _repository.EncryptPlaintextPasswords());
            Assert.Equal(0, _repository.EncryptPlaintextPasswords());

            using (var connection = _database.ConnectionFactory.CreateConnection())
            {
                var stored = connection.ExecuteScalar<string>("SELECT Password FROM MigrationItems WHERE Id = @id", new { id = ids[0] });
                Assert.DoesNotContain("secret-1", stored);
            }

            // GetByIds hands the password back decrypted and leaves the null as null.
            Assert.Equal(new[] { "secret-1", null }, _repository.GetByIds(batch, ids.ToList()).Select(i => i.Password));
        }
    }
}
