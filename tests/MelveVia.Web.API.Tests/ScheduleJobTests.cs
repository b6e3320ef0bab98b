using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API that goes through the started migration service:
    // the schedule page (api/ScheduleMigration), with its validation pipeline behind the licence.
    public class ScheduleJobTests(WebApiWithService host) : IClassFixture<WebApiWithService>
    {
        [PostgresFact]
        public async Task A_batch_is_scheduled_on_the_service_and_cancelled_while_its_summary_shows_the_licence_refusal()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                GoogleExportDomain = "source.example.com",
                ExchangeWsDomainName = "example.com"
            }, Guid.Empty));
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{batchId}'");
            // The batch's own database, with the engine's statistics table, as a run leaves it.
            host.Execute($"CREATE DATABASE \"{batchId}\"");
            using var batchDatabase = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(host.ConnectionString) { Database = batchId.ToString() }.ConnectionString);
            batchDatabase.Open();
            new NpgsqlCommand(@"CREATE TABLE ""UserStatistics"" (""UserId"" text PRIMARY KEY, ""State"" integer)", batchDatabase).ExecuteNonQuery();

            var summary = await client.GetFromJsonAsync<JsonElement>($"/api/ScheduleMigration/{batchId}?projectId={projectId}");
            var past = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = batchId, scheduleType = 0, scheduleOn = DateTime.UtcNow.AddMinutes(1), repeatType = 0 });
            var scheduled = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = batchId, scheduleType = 0, scheduleOn = DateTime.UtcNow.AddDays(1), repeatType = 0 });
            var stored = host.Scalar<long>($"SELECT count(*) FROM MigrationSchedulings WHERE ConfigurationId = '{batchId}'");
            var cancelled = await client.PostAsJsonAsync("/api/ScheduleMigration/cancel-schedule-migration", new { configurationId = batchId });

            // Without the licence tracker the project has no licence: the summary is not ready.
            Assert.False(summary.GetProperty("readyForScheduling").GetBoolean());
            Assert.Contains(summary.GetProperty("configurationErrors").EnumerateArray(), e => e.GetProperty("message").GetString() == "MigrationNotAllowedByPlan");
            Assert.Equal(HttpStatusCode.BadRequest, past.StatusCode);
            Assert.Equal(HttpStatusCode.OK, scheduled.StatusCode);
            Assert.Equal(1, stored);
            Assert.Contains($"Migration {batchId} scheduled", host.Output);
            Assert.Equal(HttpStatusCode.OK, cancelled.StatusCode);
            Assert.Equal(0, host.Scalar<long>($"SELECT count(*) FROM MigrationSchedulings WHERE ConfigurationId = '{batchId}'"));
            batchDatabase.Close();
            host.Execute($"DROP DATABASE \"{batchId}\" WITH (FORCE)");
        }
    }
}
