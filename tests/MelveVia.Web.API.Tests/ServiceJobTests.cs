using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API that goes through the started migration service, or
    // reads what the programs keep for the portal: remote servers (api/RemoteConnection), the
    // migration services (api/ServiceManager), their settings (api/ServiceSettings), connection
    // tests (api/TestConnection), project maintenance (api/ProjectMaintenance), notifications
    // (api/Notification) and the installer URL the service keeps (api/GlobalSettings).
    public class ServiceJobTests(WebApiWithService host) : IClassFixture<WebApiWithService>
    {
        [PostgresFact]
        public async Task The_remote_servers_are_the_started_services_secondaries()
        {
            var client = await host.SignedIn();

            var body = await client.GetStringAsync("/api/RemoteConnection/get-remote-connections");

            Assert.Contains(Environment.MachineName, body);
        }

        [PostgresFact]
        public async Task The_migration_services_list_the_started_primary()
        {
            var client = await host.SignedIn();
            host.Execute($"INSERT INTO MigrationServices (ServiceId, State, Version, UpdatedOn) VALUES ('{Environment.MachineName}', 1, '1.0', now())");

            var body = await client.GetStringAsync("/api/ServiceManager/get-migration-services");

            Assert.Contains(Environment.MachineName, body);
        }

        [PostgresFact]
        public async Task Clearing_a_projects_migration_history_reaches_the_tools_service_which_refuses_it()
        {
            var client = await host.SignedIn();
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{host.AddBatch()}'");

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-migration-history", new { projectId });

            // The service has no migration history clean-up (its README says so): the call fails there.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("ClearHistory", host.Output);
        }

        [PostgresFact]
        public async Task The_services_callbacks_take_only_the_service_scheme()
        {
            var client = await host.SignedIn();

            var response = await client.PostAsync("/api/Command/secondarymigrationservicesupdated", null);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [PostgresFact]
        public async Task A_users_notification_is_listed_until_it_is_viewed()
        {
            var client = await host.SignedIn();
            host.Execute($@"INSERT INTO Notifications (Level, UserId, Type, Title, Message)
SELECT 2, ""Id"", 0, '{{""Key"":""Title"",""Args"":[]}}', '{{""Key"":""Batch {{0}} done"",""Args"":[""B1""]}}' FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}'");

            var listed = await client.GetFromJsonAsync<JsonElement>("/api/Notification");
            var notification = Assert.Single(listed.GetProperty("notifications").EnumerateArray());
            Assert.Equal("Batch B1 done", notification.GetProperty("message").GetString());
            Assert.Equal(1, listed.GetProperty("totalNotificationsCount").GetInt64());

            var viewed = await client.PostAsJsonAsync("/api/Notification/set-as-viewed", new { notificationIds = new[] { notification.GetProperty("id").GetInt64() } });

            Assert.Equal(HttpStatusCode.OK, viewed.StatusCode);
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>("/api/Notification")).GetProperty("notifications").EnumerateArray());
        }
    
        [PostgresFact]
        public async Task The_primary_service_settings_carry_the_started_services_defaults()
        {
            var client = await host.SignedIn();

            var settings = await client.GetFromJsonAsync<JsonElement>("/api/ServiceSettings/get-primary-settings");

            Assert.True(settings.GetProperty("runSecondaryService").GetProperty("defaultValue").GetBoolean());
        }

        [PostgresFact]
        public async Task The_installer_url_is_the_one_the_started_service_keeps_in_the_global_settings()
        {
            var client = await host.SignedIn();

            var answer = await client.GetFromJsonAsync<JsonElement>("/api/GlobalSettings/installer-url");

            Assert.Equal(MelveVia.Migrate.Common.VersionHelper.BuildInstallerUrl(), answer.GetProperty("installerUrl").GetString());
        }

        [PostgresFact]
        public async Task A_connection_test_runs_on_the_service_which_reports_another_connection_of_the_same_server()
        {
            var client = await host.SignedIn();
            var imap = new { serverAddress = "imap.example.com", serverPort = 993, startTls = true, testUsername = "tester", testPassword = "secret" };
            await client.PostAsJsonAsync("/api/ImapConnections", new { name = "First", connectionType = 0, settings = imap });
            var second = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Second", connectionType = 0, settings = imap });
            var connectionId = (await second.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

            var started = await client.PostAsJsonAsync("/api/TestConnection/start", new { connectionId, testConnectionType = 0 });
            var testId = (await started.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("testId").GetString();
            JsonElement result;
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!(result = await client.GetFromJsonAsync<JsonElement>("/api/TestConnection/" + testId)).GetProperty("completed").GetBoolean())
            {
                Assert.True(DateTime.UtcNow < end, result.ToString());
                await Task.Delay(200);
            }

            var collision = result.GetProperty("results").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Collision");
            Assert.Equal("Other connections use the same domain: First", collision.GetProperty("message").GetString());
        }
    }
}
