using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // A starting migration service ends every running worker, so the run waits until the other
    // tests (and their services) are done.
    [CollectionDefinition(nameof(BatchRunTests), DisableParallelization = true)]
    public class BatchRunCollection
    {
    }

    // A batch run as a new user runs it, from the web API with the migration service started (its
    // secondary may run two items): an IMAP source (a Dovecot server of the test's own), an Azure
    // storage destination, a project and a batch of two items; the batch's database on the
    // service's server, the schedule summary behind the licence, a schedule due now that the
    // primary starts and hands to the secondary, one worker an item; the run archived with its
    // items' states, the domain's statistics; a second run stopped, archived as stopped.
    [Collection(nameof(BatchRunTests))]
    public class BatchRunTests(BatchRunTests.WithWorkers host) : IClassFixture<BatchRunTests.WithWorkers>
    {
        public sealed class WithWorkers : WebApiWithService
        {
            protected override int MaxUsersPerNode => 2;
        }

        [PostgresFact]
        public async Task A_batch_gets_its_database_runs_a_worker_an_item_and_its_runs_are_archived_finished_and_stopped()
        {
            using var imap = new DovecotServer(("anna@source.example", "Anna-Passw0rd"), ("bert@source.example", "Bert-Passw0rd"));
            imap.Append("anna@source.example", "Anna-Passw0rd", "INBOX", DovecotServer.Message("carl@source.example", "anna@source.example", "Hello", "Hello Anna"));
            var domain = $"run-{Guid.NewGuid():N}.example";
            var client = await host.SignedIn();
            var source = await Connection(client, "ImapConnections", 0, new { serverAddress = "127.0.0.1", serverPort = imap.Port, startTls = false, testUsername = "anna@source.example", testPassword = "Anna-Passw0rd" });
            var destination = await Connection(client, "AzureStorageConnections", 1, new { domainName = domain, storageAccountName = "melvevia", storageAccountKey = Convert.ToBase64String(new byte[64]), azureEnvironment = 0, containerName = "mail" });
            var project = await client.PostAsJsonAsync("/api/ConnectionsProject/create-project", new { name = "Run", sourceConnectionId = source, destinationConnectionId = destination });
            var projectId = (await project.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("projectId").GetGuid();
            var batch = await client.PostAsJsonAsync("/api/ConnectionBatches/create-connection-batch", new { projectId, batchName = "Mail", sourceConnectionId = source, destinationConnectionId = destination, migrationItemsBatchType = 100 });
            var batchId = await batch.Content.ReadFromJsonAsync<Guid>();
            foreach (var (user, password) in new[] { ("anna", "Anna-Passw0rd"), ("bert", "Bert-Passw0rd") })
            {
                var item = await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item", new { configurationId = batchId, exportName = user + "@source.example", importName = $"{user}@{domain}", password, migrate = true, mail = true });
                Assert.Equal(HttpStatusCode.OK, item.StatusCode);
            }

            await Until(() => Task.FromResult(host.Output.Contains($"The database of batch {batchId} is created")));
            var summary = await client.GetFromJsonAsync<JsonElement>($"/api/ScheduleMigration/{batchId}?projectId={projectId}");
            var past = await Schedule(client, batchId, DateTime.UtcNow.AddHours(-1), 0);
            var scheduled = await Schedule(client, batchId, DateTime.UtcNow.AddSeconds(10), 1);
            var finished = await Archive(client, batchId, 1);
            var items = await client.GetFromJsonAsync<JsonElement>($"/api/BatchMigrationItems/migration-items?configurationId={batchId}");
            var domainStatistics = await client.GetFromJsonAsync<JsonElement>($"/api/DomainStatistics/user-domain-statistics?projectId={projectId}&pageSize=10&pageNumber=0&sortDirection=1");

            // Run again, and stop the run as soon as the primary has started it.
            await client.PostAsJsonAsync("/api/ScheduleMigration/cancel-schedule-migration", new { configurationId = batchId });
            await Schedule(client, batchId, DateTime.UtcNow.AddSeconds(10), 1);
            var primary = host.Services.GetRequiredService<IGrpcClientsFactory>().BuildPrimaryMigrationServiceClient(false);
            await Until(async () => await primary.GetMigrationProcessState(batchId.ToString()) is MigrationProcessState.PreparingData or MigrationProcessState.Running);
            await primary.Stop(batchId.ToString());
            var stopped = await Archive(client, batchId, 2);

            Assert.Equal(HttpStatusCode.OK, batch.StatusCode);
            Assert.Equal(1, host.Scalar<long>($"SELECT count(*) FROM pg_database WHERE datname = '{batchId}'"));
            // The licence stays in force: the plan refuses the batch, and every other check passed.
            Assert.False(summary.GetProperty("readyForScheduling").GetBoolean());
            Assert.Equal(["MigrationNotAllowedByPlan"], summary.GetProperty("configurationErrors").EnumerateArray().Select(e => e.GetProperty("message").GetString()));
            Assert.Equal(2, summary.GetProperty("itemCount").GetInt32());
            Assert.Equal(HttpStatusCode.BadRequest, past.StatusCode);
            Assert.Equal(HttpStatusCode.OK, scheduled.StatusCode);
            Assert.Contains($"Starting item anna@{domain} of migration {batchId}", host.Output);
            Assert.Contains($"Starting item bert@{domain} of migration {batchId}", host.Output);

            // Each item's worker ran its IMAP exporter up to the licence check, which refused it.
            var totals = finished.GetProperty("totalMigrationStatisticsArchive");
            Assert.Equal(MigrationProcessState.Completed, Enum.Parse<MigrationProcessState>(totals.GetProperty("migrationState").GetString()!, true));
            Assert.Equal(2, totals.GetProperty("failedMigrationItemsCount").GetInt32());
            Assert.All(finished.GetProperty("migrationItemStatisticsArchive").EnumerateArray(), i =>
            {
                Assert.Equal("Failed", i.GetProperty("state").GetString());
                Assert.Contains("licence", i.GetProperty("status").GetString());
            });
            Assert.Equal(2, items.GetProperty("totalItems").GetInt32());
            Assert.Equal(0, domainStatistics.GetProperty("totalRecordsCount").GetInt32());
            totals = stopped.GetProperty("totalMigrationStatisticsArchive");
            Assert.Equal(MigrationProcessState.Stopped, Enum.Parse<MigrationProcessState>(totals.GetProperty("migrationState").GetString()!, true));
            Assert.Equal("UserStopMigration", totals.GetProperty("stopReason").GetString());

            Npgsql.NpgsqlConnection.ClearAllPools();
            host.Execute($"DROP DATABASE \"{batchId}\" WITH (FORCE); DROP DATABASE IF EXISTS \"{domain}\" WITH (FORCE)");
        }

        private static async Task<int> Connection(HttpClient client, string controller, int type, object settings)
        {
            var response = await client.PostAsJsonAsync($"/api/{controller}", new { name = controller, connectionType = type, settings });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        }

        private static Task<HttpResponseMessage> Schedule(HttpClient client, Guid batchId, DateTime scheduleOn, int repeatType) =>
            client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = batchId, scheduleType = 0, scheduleOn, repeatType });

        // The statistics of the batch's archived run number `count` (newest first in the list), once
        // it is archived.
        private static async Task<JsonElement> Archive(HttpClient client, Guid batchId, int count)
        {
            JsonElement archives = default;
            await Until(async () => (archives = await client.GetFromJsonAsync<JsonElement>($"/api/Archive/get-archive-items?configurationId={batchId}")).GetArrayLength() == count);
            var archiveId = archives[0].GetProperty("id").GetInt32();
            return await client.GetFromJsonAsync<JsonElement>($"/api/Archive/archive-statistics?configurationId={batchId}&archiveId={archiveId}");
        }

        private static async Task Until(Func<Task<bool>> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(90);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out.");
                await Task.Delay(50);
            }
        }
    }
}
