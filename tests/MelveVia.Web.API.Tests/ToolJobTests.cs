using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The started web API with the migration service, both with the product instance's id that the
    // installer would write (MELVEVIA_INSTANCE_ID, the key of the connections' sign-in data).
    public sealed class ToolsHost : WebApiWithService
    {
        static ToolsHost()
        {
            Environment.SetEnvironmentVariable("MELVEVIA_INSTANCE_ID", "webapi-tests");
        }

        public IToolsService Tools => Services.GetRequiredService<IGrpcClientsFactory>().BuildToolsClientService();

        // A batch of the administrator's project whose configuration is the given one.
        public Guid AddBatch(Configuration configuration)
        {
            var id = AddBatch();
            using var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand("UPDATE Configurations SET Configuration = @data WHERE Id = @id", connection);
            command.Parameters.AddWithValue("data", ConfigurationUtils.SerializeConfiguration(configuration, id));
            command.Parameters.AddWithValue("id", id);
            command.ExecuteNonQuery();
            return id;
        }

        public Guid ProjectOf(Guid configurationId) => Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{configurationId}'");
    }

    // One test a job of the tools service and the connection test, each from the started web API
    // (its routes, or its gRPC client where no route calls the tool).
    public class ToolJobTests(ToolsHost host) : IClassFixture<ToolsHost>
    {
        private static Configuration Imap(int port, string password) => new()
        {
            MigrationPlatform = MigrationPlatformExport.Imap,
            ImapServerAddress = "127.0.0.1",
            ImapServerPort = port,
            ImapSSL = false,
            ImapAuthentication = ImapAuthentication.UserCredentials,
            ImapTestName = "anna",
            ImapTestPassword = password
        };

        [PostgresFact]
        public async Task An_imap_connection_test_signs_in_to_the_server_and_fails_with_a_wrong_password()
        {
            using var dovecot = new DovecotServer(("anna", "right-Passw0rd"));
            MelveVia.Migrate.Common.InstanceHelper.WriteInstanceId("webapi-tests");
            var client = await host.SignedIn();

            var right = await TestConnection(client, "Right", dovecot.Port, "right-Passw0rd");
            var wrong = await TestConnection(client, "Wrong", dovecot.Port, "wrong-Passw0rd");

            var platform = right.GetProperty("results").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Platform");
            Assert.Equal("0", platform.GetProperty("status").ToString());
            Assert.Contains("INBOX", platform.GetProperty("message").GetString());
            var refused = wrong.GetProperty("results").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Platform");
            Assert.Equal("1", refused.GetProperty("status").ToString());
        }

        [PostgresFact]
        public void A_batchs_imap_folders_are_listed_from_its_source_server()
        {
            using var dovecot = new DovecotServer(("anna", "right-Passw0rd"));
            dovecot.Append("anna", "right-Passw0rd", "Projects", DovecotServer.Message("b@example.com", "anna@example.com", "Plan", "Text"));
            var configurationId = host.AddBatch(Imap(dovecot.Port, "right-Passw0rd"));

            var folders = host.Tools.GetImapFolders(new BaseToolsRequest { ConfigurationId = configurationId, ApplicationName = configurationId.ToString() });

            Assert.True(folders.Success, folders.Status.Message);
            Assert.Contains("INBOX", folders.Value);
            Assert.Contains("Projects", folders.Value);
        }

        [PostgresFact]
        public void A_powershell_function_and_a_script_run_in_the_service_and_a_missing_embedded_module_fails()
        {
            var function = host.Tools.RunPowerShellFunction(new PowerShellFunctionContext
            {
                LoadScripts = [new ScriptReference { Type = ScriptType.Inline, Script = "function Get-Greeting($name) { \"Hello $name\" }" }],
                Function = "Get-Greeting",
                Parameters = new Dictionary<string, object> { ["name"] = "Anna" }
            });
            var script = host.Tools.RunPowerShellScript(new ExecutePowershellParametersDto { Script = "'Batch ' + (2 * 21) + ' of userName'", ReplacementVars = [new("userName", "Anna")], Step = "Test" });
            var missing = host.Tools.RunPowerShellFunction(new PowerShellFunctionContext
            {
                LoadModules = [new ScriptReference { Type = ScriptType.Embedded, Script = "MelveVia.Migrate.Migration.PowerShell.Scripts.ResourceScripts.Missing.psm1" }],
                Function = "Get-Date"
            });

            Assert.True(function.Success, function.Status.Message);
            Assert.Equal("Hello Anna", function.Value.Value.Trim());
            Assert.True(script.Success, script.Status.Message);
            Assert.Equal("Batch 42 of Anna", script.Value.Value.Trim());
            Assert.False(missing.Success);
            Assert.Contains("Cannot load the script", missing.Status.Message);
        }

        [PostgresFact]
        public void A_started_powershell_function_runs_in_the_background_and_its_end_is_published()
        {
            var started = host.Tools.StartPowerShellFunction(new StartPowerShellFunction { Id = "task-1", Context = new PowerShellFunctionContext { Function = "Get-Date" } });

            Assert.True(started.Success, started.Status.Message);
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!host.Output.Contains("PublishStopPowerShellFunction") && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
            }

            // The web service client has no address to post the event to here (see README).
            Assert.Contains("PublishStopPowerShellFunction", host.Output);
        }

        [PostgresFact]
        public async Task Clearing_a_dropbox_connections_tokens_deletes_its_sign_in_data()
        {
            var client = await host.SignedIn();
            var created = await client.PostAsJsonAsync("/api/DropboxConnections", new { name = "Team " + Guid.NewGuid().ToString("N"), connectionType = 0, settings = new { teamAdminEmailAddress = "admin@team.org", testUserName = "anna@team.org", authorisationCode = "", saveWithoutOAuth = true } });
            var connectionId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var link = await (await client.PostAsJsonAsync("/api/DropboxConnections/generate-oauth", new { connectionId, adminEmail = "admin@team.org" })).Content.ReadFromJsonAsync<JsonElement>();
            await client.PostAsJsonAsync("/api/DropboxConnections/oauth-save", new { connectionId, key = link.GetProperty("key").GetString() });
            Assert.Equal(1L, host.Scalar<long>($"SELECT count(*) FROM melvevia.auth_datas WHERE ConnectionId = {connectionId}"));

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-dropbox-tokens", new { connectionId });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(0L, host.Scalar<long>($"SELECT count(*) FROM melvevia.auth_datas WHERE ConnectionId = {connectionId}"));
        }

        [PostgresFact]
        public async Task Deleting_an_archived_run_removes_its_row_within_the_calls_time()
        {
            var client = await host.SignedIn();
            var configurationId = host.AddBatch();
            var archiveId = host.Scalar<int>($"INSERT INTO Archives (ConfigurationId, StartDate) VALUES ('{configurationId}', now()) RETURNING Id");

            var started = DateTime.UtcNow;
            var response = await client.DeleteAsync($"/api/Archive/delete-archive?configurationId={configurationId}&archiveId={archiveId}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(30));
            Assert.Equal(0L, host.Scalar<long>($"SELECT count(*) FROM Archives WHERE Id = {archiveId}"));
        }

        [PostgresFact]
        public async Task Centralised_logging_is_disabled_and_without_a_logging_connection_cannot_be_enabled()
        {
            var client = await host.SignedIn();
            host.Execute($@"INSERT INTO Customers (Id, Name, CloudLoggingUrl) SELECT ""CustomerId"", 'Local', 'https://logs.example/' FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}'
ON CONFLICT (Id) DO UPDATE SET CloudLoggingUrl = EXCLUDED.CloudLoggingUrl");

            var disabled = await client.PostAsJsonAsync("/api/RemoteConnection/enable-centralised-logging", new { enabled = false });
            var enabled = await client.PostAsJsonAsync("/api/RemoteConnection/enable-centralised-logging", new { enabled = true });

            Assert.Equal(HttpStatusCode.OK, disabled.StatusCode);
            Assert.False((await disabled.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("cloudLoggingEnabled").GetBoolean());
            Assert.False((await client.GetFromJsonAsync<JsonElement>("/api/RemoteConnection/get-centralised-logging-connection")).GetProperty("cloudLoggingEnabled").GetBoolean());
            Assert.Equal(HttpStatusCode.BadRequest, enabled.StatusCode);
        }

        [PostgresFact]
        public async Task Clearing_a_projects_google_drive_mappings_empties_its_import_domains_mappings()
        {
            var domain = "drive" + Guid.NewGuid().ToString("N");
            GlobalMigrationPostgreDatabaseCreator.Create(host.ConnectionString, domain);
            var domainDatabase = new NpgsqlConnectionStringBuilder(host.ConnectionString) { Database = domain }.ConnectionString;
            try
            {
                using (var connection = new NpgsqlConnection(domainDatabase))
                {
                    connection.Open();
                    using var insert = new NpgsqlCommand(@"INSERT INTO ""InternalDocumentRecord"" (""Id"", ""UserId"", ""SourceId"") VALUES ('r1', 'ann@example.com', 'doc1')", connection);
                    insert.ExecuteNonQuery();
                }

                var configurationId = host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = domain });
                var client = await host.SignedIn();

                var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-google-drive-mappings", new { projectId = host.ProjectOf(configurationId) });

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(0L, new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(host.ConnectionString, domain).CountDocumentMappingsForUser("ann@example.com"));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                host.Execute($"DROP DATABASE IF EXISTS {domain} WITH (FORCE)");
            }
        }

        private async Task<JsonElement> TestConnection(HttpClient client, string name, int port, string password)
        {
            var created = await client.PostAsJsonAsync("/api/ImapConnections", new { name, connectionType = 0, settings = new { serverAddress = "127.0.0.1", serverPort = port, startTls = false, testUsername = "anna", testPassword = password } });
            var connectionId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var started = await client.PostAsJsonAsync("/api/TestConnection/start", new { connectionId, testConnectionType = 0 });
            var testId = (await started.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("testId").GetString();
            JsonElement result;
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!(result = await client.GetFromJsonAsync<JsonElement>("/api/TestConnection/" + testId)).GetProperty("completed").GetBoolean())
            {
                Assert.True(DateTime.UtcNow < end, result.ToString());
                await Task.Delay(200);
            }

            return result;
        }
    }
}
