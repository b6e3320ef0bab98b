/*
 * Tests the PostgreSQL registry repositories against a database fixture that the class's tests
 * share. One test writes the master entry in two partial updates and checks that they merge. The
 * other reports two machines, deletes the stale one and checks that one row remains.
 */
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // How the programs find each other: the web API writes its URL into the master registry
    // (ApiHostUrlUpdater), the service controller reports its service's state (heartbeat) and the
    // web API lists the services (ServiceManagerHelper).
    public class RegistryTests : IClassFixture<PostgresDatabase>
    {
        private readonly PostgresDatabase _database;

        public RegistryTests(PostgresDatabase database)
        {
            _database = database;
        }

        [PostgresFact]
        public void The_web_api_url_update_keeps_the_primary_machine_that_the_migration_service_registered()
        {
            var registry = new MasterRegistryRepositoryPostgre(_database.ConnectionFactory);
            var first = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The registry starts empty. The second update carries no MasterEndpoint, yet the
            // entry read back still holds "PRIMARY01", so a field left unset by an update keeps
            // its stored value while the timestamp takes the later one.
            Assert.Null(registry.Get());
            registry.Update(new MasterRegistryEntry { MasterEndpoint = "PRIMARY01", Timestamp = first });
            registry.Update(new MasterRegistryEntry { PrimaryServiceUrl = "https://127.0.0.1:5001/", Timestamp = first.AddMinutes(10) });

            var entry = registry.Get();
            Assert.Equal("PRIMARY01", entry?.MasterEndpoint);
            Assert.Equal("https://127.0.0.1:5001/", entry?.PrimaryServiceUrl);
            // Converting to UTC lets the comparison hold whatever DateTimeKind the value comes
            // back with.
            Assert.Equal(first.AddMinutes(10), entry?.Timestamp.ToUniversalTime());
        }

        [PostgresFact]
        public void A_machine_reports_into_one_row_and_a_machine_silent_for_longer_than_the_limit_is_removed()
        {
            var services = new MigrationServicesRepositoryPostgre(_database.ConnectionFactory);
            var now = DateTime.UtcNow;

            // NODE-A's second report overwrites its first, so it stays one row, now Running at
            // "1.1.0" and stamped now rather than 20 days ago. NODE-B was last heard 11 days ago,
            // past the 10-day limit given to DeleteOutdated, so only NODE-A survives.
            services.InsertOrUpdate("NODE-A", MigrationServiceState.StartPending, "1.0.0", now.AddDays(-20));
            services.InsertOrUpdate("NODE-A", MigrationServiceState.Running, "1.1.0", now);
            services.InsertOrUpdate("NODE-B", MigrationServiceState.Stopped, "1.0.0", now.AddDays(-11));
            services.DeleteOutdated(10);

            var entry = Assert.Single(services.GetAll());
            Assert.Equal(("NODE-A", MigrationServiceState.Running, "1.1.0"), (entry.ServiceId, entry.State, entry.Version));
        }
    }
}
