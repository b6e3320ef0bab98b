/*
 * Exercises the web API's migration endpoints on a host that runs beside the migration service.
 * Most tests set up their state by writing rows straight into the database through AddBatch,
 * Execute and Scalar, then call endpoints and compare the returned JSON. The callbacks test signs
 * its requests as the service. It listens on the SignalR hub through Hub, which connects in memory
 * via the test server's handler, and checks token expiry with Sign, which re-signs the hub token's
 * claims under the web API's key. A second class, on a host without the service, checks the
 * failure paths of readiness scans.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API beside the started migration service: the schedule
    // page (api/ScheduleMigration, with its validation pipeline behind the licence), the domain
    // statistics that the runs leave (api/DomainStatistics), the archived runs (api/Archive), readiness scans
    // (api/MigrationReadiness), environment scans (api/EnvironmentScan, behind the licence) and
    // the e-mail templates (api/EmailTemplates) that the service sends, and the service's
    // callbacks (api/Command, with the service's own token).
    public class MigrationJobTests(WebApiWithService host) : IClassFixture<WebApiWithService>
    {
        [PostgresFact]
        public async Task A_batch_is_scheduled_on_the_service_and_cancelled_while_its_summary_shows_the_licence_refusal()
        {
            var client = await host.SignedIn();
            // The batch has a Google export and an Office 365 import, serialized by the engine's
            // own utility.
            var batchId = host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                GoogleExportDomain = "source.example.com",
                ExchangeWsDomainName = "example.com"
            }, Guid.Empty));
            // AddBatch creates the project too, so its id is read back from the new configuration
            // row.
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{batchId}'");
            // The batch's own database, with the engine's statistics table, as a run leaves it.
            host.Execute($"CREATE DATABASE \"{batchId}\"");
            // The connection string is the host's, with the database switched to the one named
            // after the batch id.
            using var batchDatabase = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(host.ConnectionString) { Database = batchId.ToString() }.ConnectionString);
            batchDatabase.Open();
            // Quoting keeps the mixed-case table and column names as written, since PostgreSQL
            // folds unquoted names to lower case.
            new NpgsqlCommand(@"CREATE TABLE ""UserStatistics"" (""UserId"" text PRIMARY KEY, ""State"" integer)", batchDatabase).ExecuteNonQuery();

            var summary = await client.GetFromJsonAsync<JsonElement>($"/api/ScheduleMigration/{batchId}?projectId={projectId}");
            // A start one minute ahead is expected to be refused with 400, while a start one day
            // ahead is accepted.
            var past = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = batchId, scheduleType = 0, scheduleOn = DateTime.UtcNow.AddMinutes(1), repeatType = 0 });
            var scheduled = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = batchId, scheduleType = 0, scheduleOn = DateTime.UtcNow.AddDays(1), repeatType = 0 });
            // The count is taken between scheduling and cancelling, so it sees the single stored
            // schedule.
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
            // Cancelling removes the stored schedule, so the count drops from 1 to 0.
            Assert.Equal(0, host.Scalar<long>($"SELECT count(*) FROM MigrationSchedulings WHERE ConfigurationId = '{batchId}'"));
            batchDatabase.Close();
        }

        [PostgresFact]
        public async Task The_domain_statistics_sum_each_users_items_and_the_portals_figures_wait_for_a_licence()
        {
            var client = await host.SignedIn();
            // A default batch supplies the project; only its id is used here.
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{host.AddBatch()}'");
            // N formats the GUID as 32 hex digits without hyphens, so each run gets its own
            // domain.
            var domain = $"stats-{projectId:N}.example.com";
            // The CTE inserts an Office 365 destination connection for the project's customer with
            // this domain and links it to the project. Three statistics rows follow: anna has two
            // item types and bert has one.
            host.Execute($@"
WITH d AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus)
    SELECT CustomerId, 'm365 {projectId}', '{domain}', {(int)MigrationPlatformImport.Office365}, 1, 0 FROM Projects WHERE Id = '{projectId}' RETURNING Id)
INSERT INTO ProjectConnections (ProjectId, DestinationConnectionId, CreatedBy) SELECT '{projectId}', Id, '{Guid.NewGuid()}' FROM d;
INSERT INTO DomainStatistics (Domain, UserId, ItemType, Count, Size, Duration, StatDate) VALUES
    ('{domain}', 'anna', 0, 3, 300, 10, now()), ('{domain}', 'anna', 1, 2, 700, 20, now()), ('{domain}', 'bert', 0, 1, 50, 5, now())");

            var users = await client.GetFromJsonAsync<JsonElement>($"/api/DomainStatistics/user-domain-statistics?projectId={projectId}&pageSize=10&pageNumber=0&sortDirection=1");
            var portal = await client.GetAsync($"/api/DomainStatistics/domain-statistics?projectId={projectId}");

            // The two users give two records, although there are three rows.
            Assert.Equal(2, users.GetProperty("totalRecordsCount").GetInt32());
            // With sortDirection=1 the first entry is expected to be anna.
            var anna = users.GetProperty("userDomainStatistics").EnumerateArray().First();
            Assert.Equal("anna", anna.GetProperty("userId").GetString());
            // Anna's sizes add up as 300 + 700 = 1000 and her counts as 3 + 2 = 5, across item
            // types 0 and 1.
            Assert.Equal(1000, anna.GetProperty("sizeInBytes").GetInt64());
            Assert.Equal(5, anna.GetProperty("count").GetInt64());
            // The portal figures are expected to be refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, portal.StatusCode);
        }

        [PostgresFact]
        public async Task An_archived_run_is_listed_and_gives_its_end_state_items_and_parallel_parts()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch();
            // In the verbatim interpolated string, doubled braces and doubled quotes become
            // literal ones, which yields the JSON {"State":5,"StopReason":1}. These numbers are
            // expected to come back as Stopped and UserStopMigration.
            var archiveId = host.Scalar<int>($@"INSERT INTO Archives (ConfigurationId, StartDate, CompletedDate, SourcePlatform, DestinationPlatform, SerializedArchiveSummaryData)
VALUES ('{batchId}', now() - interval '1 hour', now(), 'GoogleAppsMigration', 'Office365', '{{""State"":5,""StopReason"":1}}') RETURNING Id");
            // The user sizes 700 + 200 add up to the 900 total. Anna, who migrates in parallel,
            // also gets a single parallel part of 300.
            host.Execute($@"
INSERT INTO ArchiveTotalStatistics (ArchiveId, SizeImported) VALUES ({archiveId}, 900);
INSERT INTO ArchiveUserStatistics (ArchiveId, UserId, State, MigrateItemsInParallel, SizeImported) VALUES
    ({archiveId}, 'anna@dst.org', {(int)MigrationState.Success}, true, 700), ({archiveId}, 'bert@dst.org', {(int)MigrationState.Failed}, false, 200);
INSERT INTO ArchiveParallelStatistics (ArchiveId, UserId, ParallelMigrationType, State, SizeImported) VALUES ({archiveId}, 'anna@dst.org', 1, {(int)MigrationState.Success}, 300)");

            var archives = await client.GetFromJsonAsync<JsonElement>($"/api/Archive/get-archive-items?configurationId={batchId}");
            // Sorting by SizeImported in descending order puts anna (700) ahead of bert (200),
            // which the name order checked below relies on.
            var statistics = await client.GetFromJsonAsync<JsonElement>($"/api/Archive/archive-statistics?configurationId={batchId}&archiveId={archiveId}&sortColumn=SizeImported&sortDirection=Desc");

            Assert.Equal(archiveId, Assert.Single(archives.EnumerateArray()).GetProperty("id").GetInt32());
            var totals = statistics.GetProperty("totalMigrationStatisticsArchive");
            Assert.Equal(MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Stopped, Enum.Parse<MelveVia.Grpc.Common.Models.Enums.MigrationProcessState>(totals.GetProperty("migrationState").GetString()));
            Assert.Equal("UserStopMigration", totals.GetProperty("stopReason").GetString());
            // The completed and failed counts come from the per-user states: one Success and one
            // Failed.
            Assert.Equal(1, totals.GetProperty("completedMigrationItemsCount").GetInt32());
            Assert.Equal(1, totals.GetProperty("failedMigrationItemsCount").GetInt32());
            var items = statistics.GetProperty("migrationItemStatisticsArchive").EnumerateArray().ToList();
            Assert.Equal(["anna@dst.org", "bert@dst.org"], items.Select(i => i.GetProperty("importName").GetString()));
            // The parallel part is nested under its item, here the first one, anna.
            Assert.Equal(300, Assert.Single(items[0].GetProperty("parallelMigrationItemStatistics").EnumerateArray()).GetProperty("sizeImportedInBytes").GetInt64());
        }

        [PostgresFact]
        public async Task A_readiness_scan_runs_on_the_service_and_its_tests_show_by_group_once_it_completed()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                ExchangeWsDomainName = "example.com"
            }, Guid.Empty));

            // The state is read before the scan starts, to check that this platform pair supports
            // scanning.
            var before = await client.GetFromJsonAsync<JsonElement>($"/api/MigrationReadiness/get-state?configurationId={batchId}");
            var started = await client.PostAsJsonAsync("/api/MigrationReadiness/start-scan", new { configurationId = batchId });
            // The loop polls every 200 ms for up to 60 seconds while the status is 60 or 70. It
            // ends at the deadline without failing, and the status assertion then catches a scan
            // that never finished.
            var end = DateTime.UtcNow.AddSeconds(60);
            JsonElement after;
            while ((after = await client.GetFromJsonAsync<JsonElement>($"/api/MigrationReadiness/get-state?configurationId={batchId}&includeTests=true"))
                   .GetProperty("status").GetInt32() is 60 or 70 && DateTime.UtcNow < end)
            {
                await Task.Delay(200);
            }

            // A second start after the scan has finished is expected to be accepted.
            var again = await client.PostAsJsonAsync("/api/MigrationReadiness/start-scan", new { configurationId = batchId });

            Assert.True(before.GetProperty("isScanSupported").GetBoolean());
            Assert.True(started.IsSuccessStatusCode);
            // Neither Google nor Microsoft 365 is reached here, so their users' tests fail: the scan
            // completes with warnings, its tests under their groups' titles.
            Assert.Equal((20, "example.com"), (after.GetProperty("status").GetInt32(), after.GetProperty("domain").GetString()));
            var groups = after.GetProperty("tests").EnumerateArray().Where(t => t.GetProperty("isGroupSection").GetBoolean()).Select(t => t.GetProperty("title").GetString());
            // The group sections are expected in this order.
            Assert.Equal(["HR_ReadinessSettings", "HR_ReadinessDomainData", "HR_ReadinessUserList"], groups);
            Assert.True(again.IsSuccessStatusCode);
        }

        [PostgresFact]
        public async Task An_environment_scan_reads_the_service_and_waits_for_a_licence_before_it_starts()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                GoogleExportDomain = "source.example.com"
            }, Guid.Empty));
            // Of the two items only one has Migrate set, so the summary reads "1/2".
            host.Execute($"INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName, Migrate) VALUES ('{batchId}', 'a', 'a', true), ('{batchId}', 'b', 'b', false)");

            var data = await client.GetFromJsonAsync<JsonElement>($"/api/EnvironmentScan/get-scan-data?configurationId={batchId}");
            var started = await client.PostAsJsonAsync("/api/EnvironmentScan/start-scan", new
            {
                configurationId = batchId, scanType = 0, maxThreads = 4, emailFromDateTime = DateTime.UtcNow.AddYears(-1), emailToDateTime = DateTime.UtcNow,
                filesFromDateTime = DateTime.UtcNow.AddYears(-1), filesToDateTime = DateTime.UtcNow
            });
            // The primary service is asked directly over gRPC for its environment scan state,
            // bypassing the web API.
            var status = await host.Services.GetRequiredService<MelveVia.Grpc.Clients.Interfaces.IGrpcClientsFactory>().BuildPrimaryMigrationServiceClient(false).GetEnvironmentScanState();

            Assert.Equal("1/2", data.GetProperty("importItemsSummary").GetString());
            Assert.False(data.GetProperty("hasLicense").GetBoolean());
            Assert.Equal(HttpStatusCode.OK, started.StatusCode);
            // The web API answered 200, but the service's scan is expected not to belong to this
            // batch.
            Assert.NotEqual(batchId, status.ConfigurationId);
        }

        [PostgresFact]
        public async Task A_projects_templates_are_listed_one_a_type_with_their_place_holders_and_a_saved_one_is_reloaded_on_the_service()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch();
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{batchId}'");

            // Lists the project's templates of type 3. currentEmailNotification is the one saved
            // below.
            var templates = await client.GetFromJsonAsync<JsonElement>($"/api/EmailTemplates/{projectId}?type=3");
            var current = templates.GetProperty("currentEmailNotification");
            var template = new { id = current.GetProperty("id").GetInt32(), address = "ops@example.com", subject = "Scheduled", body = "A migration is scheduled.", enable = true, data = new { configurationId = batchId } };
            // `with` on an anonymous type copies it and changes only address. The copy is expected
            // to be refused with 400.
            var wrongAddress = await client.PostAsJsonAsync("/api/EmailTemplates/save-template", template with { address = "not an address" });
            var saved = await client.PostAsJsonAsync("/api/EmailTemplates/save-template", template);
            // Subject and Data are joined with a bar so that one scalar query checks both.
            var stored = host.Scalar<string>($"SELECT Subject || '|' || Data FROM EmailNotifications WHERE Id = {template.id}");

            // One template is expected for each EmailNotificationType value.
            Assert.Equal(Enum.GetValues<ObbeNo.Common.Models.EmailNotificationType>().Length, templates.GetProperty("emailNotifications").GetArrayLength());
            Assert.Equal("None", templates.GetProperty("projectConfigurations")[0].GetProperty("value").GetString());
            Assert.Equal(HttpStatusCode.BadRequest, wrongAddress.StatusCode);
            Assert.Equal(["project", "date", "schedule"], current.GetProperty("parameters").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // Data is stored as JSON with the batch id as a string.
            Assert.Equal($"Scheduled|{{\"configurationId\":\"{batchId}\"}}", stored);
        }

        [PostgresFact]
        public async Task The_services_callbacks_pass_a_readiness_result_and_a_stopped_function_on_to_the_browser()
        {
            // Builds a token signed with the service's Auth secret, so the Command endpoints
            // accept the calls as coming from the service.
            var secret = host.Services.GetRequiredKeyedService<MelveVia.Grpc.Common.Interfaces.IJwtSecretProvider>(MelveVia.Grpc.Common.Models.Enums.AppMetadataType.Auth);
            var token = new MelveVia.Grpc.Clients.Utils.ServiceJwtProvider(Microsoft.Extensions.Options.Options.Create(new MelveVia.Grpc.Common.Configs.ServiceAuthConfig()), secret).GetToken();
            var service = host.CreateClient();
            service.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var batchId = host.AddBatch();
            // The hub token comes from a signed-in user and is what the browser-side hub
            // connection authenticates with.
            var hubToken = (await (await (await host.SignedIn()).PostAsync("/api/Account/hub-token", null)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString();
            // TrySetResult means a repeated push does not throw once the task has completed.
            var pushed = new TaskCompletionSource<JsonElement>();
            await using var browser = Hub(hubToken);
            // The handler is registered before StartAsync, so no push can arrive while no handler
            // is listening.
            browser.On<JsonElement>("OnMigrationReadinessComplete", result => pushed.TrySetResult(result));
            await browser.StartAsync();

            var readiness = await service.PostAsJsonAsync("/api/Command/migrationreadinesscompleted", new { id = "scan-1", configurationId = batchId });
            // Reports a failed function with a message, for the batch rather than for a
            // connection.
            var stopped = await service.PostAsJsonAsync("/api/Command/stoppowershellfunction", new { id = "task-1", configurationId = batchId, output = new { status = new { success = false, message = "failed" } } });
            var forged = host.CreateClient();
            // The range drops the last two characters and appends "xx", which alters the token's
            // signature. The call made with it is expected to get 401.
            forged.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token[..^2] + "xx");

            Assert.Equal(HttpStatusCode.OK, readiness.StatusCode);
            Assert.Equal(HttpStatusCode.OK, stopped.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await forged.PostAsync("/api/Command/secondarymigrationservicesupdated", null)).StatusCode);
            // Waits up to 30 seconds for the readiness push and checks that it names this batch.
            Assert.Equal(batchId, (await pushed.Task.WaitAsync(TimeSpan.FromSeconds(30))).GetProperty("configurationId").GetGuid());
            // The time claims are dropped so that Sign can set fresh ones without duplicates.
            var claims = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(hubToken).Claims.Where(c => c.Type is not ("exp" or "nbf" or "iat"));
            // Signed to expire one minute ago, so the only difference from the real hub token is
            // its lifetime.
            var expired = Hub(Sign(claims, DateTime.UtcNow.AddMinutes(-1)));
            // Starting the hub with the expired token fails with an HttpRequestException whose
            // message mentions 401.
            Assert.Contains("401", (await Assert.ThrowsAsync<HttpRequestException>(() => expired.StartAsync())).Message);
        }

        // A portal's hub connection, as a browser opens it: the hub token as access_token, over long polling on the test host.
        private HubConnection Hub(string token) => new HubConnectionBuilder()
            .WithUrl(new Uri(host.Server.BaseAddress, MelveVia.Web.API.AppRoutes.Hubs), Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling, options =>
            {
                options.AccessTokenProvider = () => Task.FromResult(token);
                // The handler comes from the test server, so the hub traffic stays in memory
                // instead of going over a network socket.
                options.HttpMessageHandlerFactory = _ => host.Server.CreateHandler();
            }).Build();

        // The hub token's claims under the web API's key, expiring at the given time.
        private string Sign(IEnumerable<System.Security.Claims.Claim> claims, DateTime expires)
        {
            // The WebAPI-keyed secret is used here, not the Auth secret that the service's tokens
            // are signed with.
            var provider = host.Services.GetRequiredKeyedService<MelveVia.Grpc.Common.Interfaces.IJwtSecretProvider>(MelveVia.Grpc.Common.Models.Enums.AppMetadataType.WebAPI);
            // The token's validity starts one minute before expires. The key id is set alongside
            // the HMAC-SHA256 key.
            return new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(null, null, claims, expires.AddMinutes(-1), expires,
                new Microsoft.IdentityModel.Tokens.SigningCredentials(new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(provider.GetSecretKey()) { KeyId = provider.GetKeyId() }, Microsoft.IdentityModel.Tokens.SecurityAlgorithms.HmacSha256)));
        }
    }

    // Readiness scans of the started web API without the migration service, which it cannot reach.
    public class MigrationJobWithoutServiceTests(WebApiHost host) : IClassFixture<WebApiHost>
    {
        [PostgresFact]
        public async Task A_readiness_scan_the_service_cannot_start_fails_and_leaves_the_batch_free_for_another_start()
        {
            var client = await host.SignedIn();
            var batchId = host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                ExchangeWsDomainName = "example.com"
            }, Guid.Empty));

            // With no service reachable, the start is expected to be refused with 400.
            var started = await client.PostAsJsonAsync("/api/MigrationReadiness/start-scan", new { configurationId = batchId });
            var state = await client.GetFromJsonAsync<JsonElement>($"/api/MigrationReadiness/get-state?configurationId={batchId}");
            // A second start is expected to get the same 400 as the first.
            var again = await client.PostAsJsonAsync("/api/MigrationReadiness/start-scan", new { configurationId = batchId });

            Assert.Equal(HttpStatusCode.BadRequest, started.StatusCode);
            // Status 50 is the state expected after the failed start.
            Assert.Equal(50, state.GetProperty("status").GetInt32());
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        }

        [PostgresFact]
        public async Task A_readiness_scan_stop_the_service_cannot_take_is_reported_as_failed()
        {
            var client = await host.SignedIn();

            // The batch is fresh and has never been scanned. Stopping it without the service is
            // expected to give 400.
            var stopped = await client.PostAsJsonAsync("/api/MigrationReadiness/stop-scan", new { configurationId = host.AddBatch() });

            Assert.Equal(HttpStatusCode.BadRequest, stopped.StatusCode);
        }
    }
}
