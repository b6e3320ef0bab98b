/*
 * Runs the main schema creation twice on an empty database. It then checks that the expected
 * tables exist and that exactly one version row is recorded. Finally it writes a user with a
 * refresh token through Entity Framework and finds that user again through the user repository.
 */
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using ObbeNo.DataAccess.DbManager.Postgre;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.Repositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The migration service's start creates the main schema through its database managers.
    public class SchemaTests : IClassFixture<EmptyPostgresDatabase>
    {
        private readonly EmptyPostgresDatabase _database;

        public SchemaTests(EmptyPostgresDatabase database)
        {
            _database = database;
        }

        [PostgresFact]
        public void Creates_the_schema_on_an_empty_database_once_and_the_identity_model_fits_it()
        {
            var manager = new ConfigurationDbManagerPostgre(_database.ConnectionFactory);

            // The second run must find the schema current and leave it as it is; the single
            // version row checked below shows that it was not recorded twice.
            manager.EnsureAllDatabasesUpToDate(false);
            manager.EnsureAllDatabasesUpToDate(false);

            using (var connection = _database.ConnectionFactory.CreateConnection())
            {
                // PostgreSQL folds unquoted names to lower case, so the Identity tables that keep
                // their mixed case were created with quoted names, and the rest come back lower
                // case.
                var tables = connection.Query<string>("SELECT table_name FROM information_schema.tables WHERE table_schema = 'public'").ToHashSet();
                Assert.Contains("AspNetUsers", tables);
                Assert.Contains("RefreshTokens", tables);
                Assert.Contains("configurations", tables);
                Assert.Contains("archiveuserstatistics", tables);
                Assert.Contains("domainstatistics", tables);
                Assert.Equal(new[] { MainDatabaseSchema.Version }, connection.Query<int>("SELECT Version FROM SchemaVersions"));
            }

            // A user with a refresh token goes through Entity Framework into the script's tables
            // and is found again by the user repository, whatever the case of the user name.
            var options = new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(_database.ConnectionString).Options;
            var userId = Guid.NewGuid();
            // Separate contexts make the later reads come from the database rather than from
            // entities that the first context is still tracking.
            using (var context = new AppDbContext(options))
            {
                // The normalized name is upper case, while the lookup below passes the lower-case
                // form.
                var user = new UserEntry { Id = userId, UserName = "Ada@Example.org", NormalizedUserName = "ADA@EXAMPLE.ORG", CustomerId = Guid.NewGuid() };
                user.RefreshTokens.Add(new RefreshToken { Token = "t1", SessionId = Guid.NewGuid(), Created = DateTime.UtcNow, Expires = DateTime.UtcNow.AddDays(1) });
                context.Users.Add(user);
                context.SaveChanges();
            }

            using (var context = new AppDbContext(options))
            {
                Assert.Equal(userId, new ApiUserRepositoryPostgre(context).GetUserByUsername("ada@example.org")?.Id);
                var stored = context.Users.Include(u => u.RefreshTokens).Single(u => u.Id == userId);
                // The token expires one day after its creation time, so it reads back as active.
                Assert.True(Assert.Single(stored.RefreshTokens).IsActive);
            }
        }
    }
}
