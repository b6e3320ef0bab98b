/*
 * Runs the web API together with the migration service against a Postgres server. It drives the
 * service's tools and the maintenance routes end to end, then checks their effects in the
 * database, Redis, local files and blob storage. ToolsHost's static constructor sets the
 * environment variables before any host starts. AddBatch writes a batch's configuration row and
 * asks the primary service to create the batch's database, and Dispose drops those databases and
 * deletes the Google folder. Tests reach the service through a signed-in HttpClient or the gRPC
 * tools client, and poll until background jobs finish.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Google.Vault;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Tests.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using Stubs.GoogleApis;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The started web API with the migration service, both with the product instance's id that the
    // installer would write (MELVEVIA_INSTANCE_ID, the key of the connections' sign-in data); the
    // service reads Google's services from a local folder of the test's own (GOOGLE_APIS_LOCAL_ROOT)
    // and Azure's blob service and the Cloud Storage stand-in's server from ports of this machine
    // (AZURE_BLOB_EMULATOR_HOST, STORAGE_EMULATOR_HOST).
    public sealed class ToolsHost : WebApiWithService
    {
        /// <summary>
        /// A new GUID in the folder name keeps each test process's Google data apart; Dispose
        /// deletes the folder.
        /// </summary>
        public static readonly string GoogleRoot = Path.Combine(Path.GetTempPath(), "tools-google-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The blob emulator in the centralised logging test is started on this port, and
        /// AZURE_BLOB_EMULATOR_HOST carries the same value.
        /// </summary>
        public static readonly int BlobPort = FreePort();
        /// <summary>
        /// A local API server answering as storage.googleapis.com on its own port;
        /// STORAGE_EMULATOR_HOST is set to its Address.
        /// </summary>
        public static readonly LocalApiServer Storage = new(new LocalStorageApi(), "storage.googleapis.com", FreePort());
        /// <summary>
        /// Databases made for batches: the configuration id and the import domain of each, dropped
        /// in Dispose.
        /// </summary>
        private readonly List<string> _databases = new();
        /// <summary>
        /// Shared with the RequestRecorder middleware; every read and write locks on the list
        /// itself.
        /// </summary>
        private readonly List<string> _requests = new();

        /// <summary>
        /// Static field initializers run before this body, so GoogleRoot, BlobPort and Storage
        /// already hold values when the variables are set, which happens before any host reads
        /// them.
        /// </summary>
        static ToolsHost()
        {
            Environment.SetEnvironmentVariable("MELVEVIA_INSTANCE_ID", "webapi-tests");
            Environment.SetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT", GoogleRoot);
            Environment.SetEnvironmentVariable("AZURE_BLOB_EMULATOR_HOST", $"http://127.0.0.1:{BlobPort}");
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", Storage.Address);
        }

        protected override bool Kestrel => true;

        /// <summary>
        /// The web API's answered requests (path and status), in the order they ended.
        /// </summary>
        public List<string> Requests
        {
            // Returns a copy made under the lock, so callers can search it while the middleware
            // keeps adding entries.
            get { lock (_requests) { return _requests.ToList(); } }
        }

        /// <summary>
        /// A new tools client is built from the factory on every access.
        /// </summary>
        public IToolsService Tools => Services.GetRequiredService<IGrpcClientsFactory>().BuildToolsClientService();

        // A batch of the administrator's project whose configuration is the given one, with the
        // service's database server as the web API sets it, and its database, which the primary
        // creates (as on the batch's creation); returns the configuration as the service loads it.
        public async Task<(Guid Id, Configuration Configuration)> AddBatch(Configuration configuration)
        {
            // The parameterless AddBatch returns the new batch's id; its configuration row is
            // overwritten below.
            var id = AddBatch();
            configuration.SqlConnectionString = ConnectionString;
            configuration.DatabaseProvider = DatabaseProvider.Postgre;
            configuration.MultiServerMigration = true;
            // The same serialized text is written to the row and deserialized for the return
            // value, so the caller gets the configuration exactly as stored.
            var stored = ConfigurationUtils.SerializeConfiguration(configuration, id);
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                // Updates the row that already exists; nothing is inserted here.
                using var command = new NpgsqlCommand("UPDATE Configurations SET Configuration = @data WHERE Id = @id", connection);
                command.Parameters.AddWithValue("data", stored);
                command.Parameters.AddWithValue("id", id);
                command.ExecuteNonQuery();
            }

            // Both names are recorded before the database is created, so Dispose still drops them
            // if creation fails; an empty import domain is skipped there.
            _databases.Add(id.ToString());
            _databases.Add(configuration.ImportDomain);
            // The customer id is the admin user's, read from AspNetUsers; the primary service
            // creates the database named by the batch id.
            await Services.GetRequiredService<IGrpcClientsFactory>().BuildPrimaryMigrationServiceClient().CreateDatabase(id.ToString(), Scalar<Guid>($"SELECT \"CustomerId\" FROM \"AspNetUsers\" WHERE \"UserName\" = '{AdminLogin}'").ToString());
            return (id, ConfigurationUtils.DeserializeConfiguration(stored, id, false));
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            // Added as a startup filter, so the recorder's middleware sits ahead of the app's own
            // pipeline and sees every request's final status.
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new RequestRecorder(_requests)));
        }

        /// <summary>
        /// The project maintenance routes take a project id, so tests look up the batch's project
        /// through this.
        /// </summary>
        public Guid ProjectOf(Guid configurationId) => Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{configurationId}'");

        protected override void Dispose(bool disposing)
        {
            // The Google folder is removed in every case; databases are dropped only when
            // disposing and a connection string exists.
            base.Dispose(disposing);
            if (Directory.Exists(GoogleRoot))
            {
                Directory.Delete(GoogleRoot, true);
            }

            if (disposing && ConnectionString != null)
            {
                foreach (var database in _databases.Where(d => !string.IsNullOrEmpty(d)))
                {
                    // Connects with the server connection string from the Postgres test variable.
                    // The name is lower-cased and quoted, and WITH (FORCE) ends open connections
                    // so the drop is not blocked.
                    Execute(Environment.GetEnvironmentVariable(PostgresFactAttribute.Variable), $"DROP DATABASE IF EXISTS \"{database.ToLowerInvariant()}\" WITH (FORCE)");
                }
            }
        }

        // Records each request's path and status once the web API has answered it.
        private sealed class RequestRecorder(List<string> requests) : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
            {
                app.Use(async (context, nextMiddleware) =>
                {
                    // The entry is added only after the inner pipeline returns, so the recorded
                    // status is the one sent; a request whose pipeline throws is not recorded.
                    await nextMiddleware();
                    lock (requests)
                    {
                        // Entries look like "/api/Command/stoppowershellfunction 200", which the
                        // started-function test waits for.
                        requests.Add($"{context.Request.Path} {context.Response.StatusCode}");
                    }
                });
                next(app);
            };
        }
    }

    // One test a job of the tools service and the connection test, each from the started web API
    // (its routes, or its gRPC client where no route calls the tool).
    public class ToolJobTests(ToolsHost host) : IClassFixture<ToolsHost>
    {
        /// <summary>
        /// An IMAP source on the local server without SSL, signing in with a user name and
        /// password; tests vary the password.
        /// </summary>
        private static Configuration Imap(int port, string password) => new()
        {
            MigrationPlatform = MigrationPlatformExport.Imap,
            MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration,
            GMailDomain = Domain("imap"),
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
            // A local IMAP server with one account and this password, disposed when the test ends.
            using var dovecot = new DovecotServer(("anna", "right-Passw0rd"));
            // Writes the same instance id that the static constructor puts in the environment.
            MelveVia.Migrate.Common.InstanceHelper.WriteInstanceId("webapi-tests");
            var client = await host.SignedIn();

            // Each password gets its own connection and its own test run.
            var right = await TestConnection(client, "Right", dovecot.Port, "right-Passw0rd");
            var wrong = await TestConnection(client, "Wrong", dovecot.Port, "wrong-Passw0rd");

            // Results are named checks. The Platform check carries the sign-in outcome: status 0
            // with a message naming INBOX on success, and status 1 on the wrong password.
            var platform = right.GetProperty("results").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Platform");
            Assert.Equal("0", platform.GetProperty("status").ToString());
            Assert.Contains("INBOX", platform.GetProperty("message").GetString());
            var refused = wrong.GetProperty("results").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Platform");
            Assert.Equal("1", refused.GetProperty("status").ToString());
        }

        [PostgresFact]
        public async Task A_batchs_imap_folders_are_listed_from_its_source_server()
        {
            using var dovecot = new DovecotServer(("anna", "right-Passw0rd"));
            // Adds a message to a Projects folder, so the listing must show a folder besides
            // INBOX.
            dovecot.Append("anna", "right-Passw0rd", "Projects", DovecotServer.Message("b@example.com", "anna@example.com", "Plan", "Text"));
            var (configurationId, _) = await host.AddBatch(Imap(dovecot.Port, "right-Passw0rd"));

            var folders = host.Tools.GetImapFolders(new BaseToolsRequest { ConfigurationId = configurationId, ApplicationName = configurationId.ToString() });

            Assert.True(folders.Success, folders.Status.Message);
            Assert.Contains("INBOX", folders.Value);
            Assert.Contains("Projects", folders.Value);
        }

        [PostgresFact]
        public void A_powershell_function_and_a_script_run_in_the_service_and_a_missing_embedded_module_fails()
        {
            // The inline script defines the function, which is then called with the named
            // parameter.
            var function = host.Tools.RunPowerShellFunction(new PowerShellFunctionContext
            {
                LoadScripts = [new ScriptReference { Type = ScriptType.Inline, Script = "function Get-Greeting($name) { \"Hello $name\" }" }],
                Function = "Get-Greeting",
                Parameters = new Dictionary<string, object> { ["name"] = "Anna" }
            });
            // The userName placeholder in the script is replaced with the given value before it
            // runs; 2 * 21 gives the 42 in the expected text.
            var script = host.Tools.RunPowerShellScript(new ExecutePowershellParametersDto { Script = "'Batch ' + (2 * 21) + ' of userName'", ReplacementVars = [new("userName", "Anna")], Step = "Test" });
            // The embedded module name resolves to no script, so the call fails with a load error
            // and Get-Date never runs.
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
        public void A_started_powershell_functions_end_reaches_the_web_api()
        {
            // The function runs in the background. Its end is reported by a call to the web API's
            // stoppowershellfunction route, which the request recorder sees.
            var started = host.Tools.StartPowerShellFunction(new StartPowerShellFunction { Id = "task-1", ConfigurationId = Guid.NewGuid(), Context = new PowerShellFunctionContext { Function = "Get-Date" } });

            Assert.True(started.Success, started.Status.Message);
            // Polls for up to 30 seconds in 100 ms steps; the assertion after the loop reports the
            // failure if the request never arrives.
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!host.Requests.Contains("/api/Command/stoppowershellfunction 200") && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }

            Assert.Contains("/api/Command/stoppowershellfunction 200", host.Requests);
        }

        [PostgresFact]
        public async Task Clearing_a_dropbox_connections_tokens_deletes_its_sign_in_data()
        {
            var client = await host.SignedIn();
            // saveWithoutOAuth lets the connection be created with an empty authorisation code;
            // its sign-in data is then saved through generate-oauth and oauth-save.
            var created = await client.PostAsJsonAsync("/api/DropboxConnections", new { name = "Team " + Guid.NewGuid().ToString("N"), connectionType = 0, settings = new { teamAdminEmailAddress = "admin@team.org", testUserName = "anna@team.org", authorisationCode = "", saveWithoutOAuth = true } });
            var connectionId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var link = await (await client.PostAsJsonAsync("/api/DropboxConnections/generate-oauth", new { connectionId, adminEmail = "admin@team.org" })).Content.ReadFromJsonAsync<JsonElement>();
            await client.PostAsJsonAsync("/api/DropboxConnections/oauth-save", new { connectionId, key = link.GetProperty("key").GetString() });
            // Exactly one sign-in row exists before clearing, so the zero afterwards shows that
            // the route deleted it.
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
            // Inserts an archive row directly and reads back its generated id.
            var archiveId = host.Scalar<int>($"INSERT INTO Archives (ConfigurationId, StartDate) VALUES ('{configurationId}', now()) RETURNING Id");

            var started = DateTime.UtcNow;
            var response = await client.DeleteAsync($"/api/Archive/delete-archive?configurationId={configurationId}&archiveId={archiveId}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The delete must succeed and must also finish within 30 seconds.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(30));
            Assert.Equal(0L, host.Scalar<long>($"SELECT count(*) FROM Archives WHERE Id = {archiveId}"));
        }

        [PostgresFact]
        public async Task Centralised_logging_enabled_grants_the_logging_connections_storage_and_keeps_its_link_until_disabled()
        {
            var client = await host.SignedIn();
            // Ensures a Customers row for the admin's customer id; ON CONFLICT turns the insert
            // into a no-op when the row exists.
            host.Execute($@"INSERT INTO Customers (Id, Name) SELECT ""CustomerId"", 'Local' FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}' ON CONFLICT (Id) DO NOTHING");
            // Enabling before any logging connection exists is expected to fail with 400, asserted
            // further down.
            var without = await client.PostAsJsonAsync("/api/RemoteConnection/enable-centralised-logging", new { enabled = true });
            // The customer's logging storage: an Azure storage account on Azurite (which .ci/run
            // installs), at the port AZURE_BLOB_EMULATOR_HOST names, with its development account.
            var blobs = Path.Combine(ToolsHost.GoogleRoot, "blobs");
            // Starts the blob emulator on the host's blob port, with its data inside the Google
            // folder that Dispose removes.
            using var azurite = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("azurite-blob",
                $"--blobHost 127.0.0.1 --blobPort {ToolsHost.BlobPort} --location {blobs} --silent --skipApiVersionCheck --loose") { RedirectStandardOutput = true })!;
            try
            {
                // Reads the emulator's output until it reports listening, so no request is sent
                // before it accepts connections; the loop also ends if the output closes.
                while (azurite.StandardOutput.ReadLine() is { } line && !line.Contains("listens on "))
                {
                }

                // A centralised logging connection to the emulator's account and its service-logs
                // container.
                var created = await client.PostAsJsonAsync("/api/AzureStorageConnections", new
                {
                    name = "Logs", connectionType = (int)PlatformConnectionType.CentralisedLogging,
                    settings = new { domainName = Domain("logs"), storageAccountName = "devstoreaccount1", azureEnvironment = 0, containerName = "service-logs",
                        storageAccountKey = "Eby8djF68fZOymErkQaUDKoiSdiMVHT9EHtVF86pTJU9HHzoVc5UWYiRs5R4dw/L4HSREFDoq/CQRLkqfkJDOg==" }
                });
                var connectionId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

                var enabled = await client.PostAsJsonAsync("/api/RemoteConnection/enable-centralised-logging", new { enabled = true });

                Assert.Equal(HttpStatusCode.BadRequest, without.StatusCode);
                Assert.Equal(HttpStatusCode.OK, enabled.StatusCode);
                // The enable response's cloudLoggingUrl must match the link from the get route and
                // point at the emulator's host and port.
                var link = new Uri((await enabled.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("cloudLoggingUrl").GetString()!);
                var shown = await client.GetFromJsonAsync<JsonElement>("/api/RemoteConnection/get-centralised-logging-connection");
                Assert.True(shown.GetProperty("cloudLoggingEnabled").GetBoolean());
                Assert.Equal(connectionId, shown.GetProperty("platformConnectionEntry").GetProperty("id").GetInt32());
                // The link is the logging container's, signed for the support access: it lists and
                // reads the logs put there, until logging is disabled.
                Assert.Equal(link.AbsoluteUri, shown.GetProperty("cloudLoggingUrl").GetString());
                Assert.Equal($"127.0.0.1:{ToolsHost.BlobPort}", link.Authority);
                // A blob is uploaded with the account key and then read back through the link
                // alone, with no credential.
                await new Azure.Storage.Blobs.BlobContainerClient(new Uri($"http://127.0.0.1:{ToolsHost.BlobPort}/devstoreaccount1/service-logs"),
                    new Azure.Storage.StorageSharedKeyCredential("devstoreaccount1", "Eby8djF68fZOymErkQaUDKoiSdiMVHT9EHtVF86pTJU9HHzoVc5UWYiRs5R4dw/L4HSREFDoq/CQRLkqfkJDOg==")).UploadBlobAsync("service.log", BinaryData.FromString("log"));
                var support = new Azure.Storage.Blobs.BlobContainerClient(link);
                Assert.Equal(new[] { "service.log" }, support.GetBlobs().Select(b => b.Name));
                Assert.Equal("log", (await support.GetBlobClient("service.log").DownloadContentAsync()).Value.Content.ToString());

                var disabled = await client.PostAsJsonAsync("/api/RemoteConnection/enable-centralised-logging", new { enabled = false });

                Assert.Equal(HttpStatusCode.OK, disabled.StatusCode);
                // After disabling, listing through the same link fails, so its access is withdrawn
                // and not only hidden.
                Assert.Throws<Azure.RequestFailedException>(() => support.GetBlobs().ToList());
                Assert.False((await client.GetFromJsonAsync<JsonElement>("/api/RemoteConnection/get-centralised-logging-connection")).GetProperty("cloudLoggingEnabled").GetBoolean());
                // Removes the connection so it does not stay in place for later tests in the
                // class.
                host.Execute($"DELETE FROM PlatformConnections WHERE Id = {connectionId}");
            }
            finally
            {
                // Stops the emulator even when an assertion has failed.
                azurite.Kill();
                azurite.WaitForExit();
            }
        }

        [PostgresFact]
        public async Task Clearing_a_projects_google_drive_mappings_empties_its_import_domains_mappings()
        {
            var domain = Domain("drive");
            var (configurationId, _) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = domain });
            // Connects to the import domain's own database, created through AddBatch, and stores
            // one document mapping for a user.
            using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(host.ConnectionString) { Database = domain }.ConnectionString))
            {
                connection.Open();
                using var insert = new NpgsqlCommand(@"INSERT INTO ""InternalDocumentRecord"" (""Id"", ""UserId"", ""SourceId"") VALUES ('r1', 'ann@example.com', 'doc1')", connection);
                insert.ExecuteNonQuery();
            }

            var client = await host.SignedIn();
            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-google-drive-mappings", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Counts that user's mappings through the Postgres repository for the domain; zero
            // shows the route emptied them.
            Assert.Equal(0L, new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(host.ConnectionString, domain).CountDocumentMappingsForUser("ann@example.com"));
        }

        [PostgresFact]
        public async Task Clearing_a_projects_migration_history_deletes_its_items_history_in_redis_and_the_domains_files()
        {
            var domain = Domain("history");
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = domain, MigrationHistoryLocation = DatabasePlatform.Sqlite });
            // A migration item ties the batch to the user's import address, whose history is kept
            // in Redis and in a file.
            host.Execute($"INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName) VALUES ('{configurationId}', 'ann@source.org', 'ann@{domain}')");
            // History entries are a Redis list in the migration-history database, under a key
            // built from the configuration and the address.
            var redis = RedisConnectionHelper.GetCachedConnection(configuration, "tests").GetDatabase((int)RedisDatabase.MigrationHistory);
            redis.ListRightPush(MigrationHistoryHelper.GetKey(configuration, $"ann@{domain}"), "entry");
            // With history on Sqlite, the test writes a file named for the user into the domain's
            // history folder, and the route must leave that folder empty.
            var folder = configuration.StorageContext.GetDomainHistoryFolder(domain);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"ann@{domain}.db"), "history");
            var client = await host.SignedIn();

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-migration-history", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(redis.KeyExists(MigrationHistoryHelper.GetKey(configuration, $"ann@{domain}")));
            Assert.Empty(Directory.GetFiles(folder));
        }

        [PostgresFact]
        public async Task Clearing_a_projects_google_tokens_empties_its_batches_token_cache()
        {
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = Domain("tokens") });
            // Saves a token valid for an hour, then loads it through a second instance to show it
            // can be read back.
            new CachedGoogleToken(configuration, "ann@example.com", "mail", Direction.Out) { Token = "token", Expiry = DateTime.UtcNow.AddHours(1) }.Save();
            var cached = new CachedGoogleToken(configuration, "ann@example.com", "mail", Direction.Out);
            Assert.True(cached.Load(cached.Id));
            var client = await host.SignedIn();

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-google-tokens", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(cached.Load(cached.Id));
        }

        [PostgresFact]
        public async Task Clearing_a_projects_office_365_tokens_empties_its_batches_token_cache()
        {
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.Office365, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = Domain("office") });
            // Saves an access token valid for an hour and confirms a separate cache instance can
            // load it before clearing.
            new MicrosoftAccessTokenCache(configuration) { Id = "ann@example.com", AccessToken = "token", ExpiredAtUtc = DateTime.UtcNow.AddHours(1) }.Save();
            var cached = new MicrosoftAccessTokenCache(configuration);
            Assert.True(cached.Load("ann@example.com"));
            var client = await host.SignedIn();

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-office-tokens", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(cached.Load("ann@example.com"));
        }

        [PostgresFact]
        public async Task Clearing_a_projects_box_tokens_empties_its_batches_token_cache()
        {
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.Box, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = Domain("box") });
            // Saves an access and refresh token pair and confirms a separate cache instance can
            // load it before clearing.
            new BoxOAuthCache(configuration, "ann@example.com") { AccessToken = "token", RefreshToken = "refresh" }.Save();
            var cached = new BoxOAuthCache(configuration, "ann@example.com");
            Assert.True(cached.Load(cached.Id));
            var client = await host.SignedIn();

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-box-tokens", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(cached.Load(cached.Id));
        }

        [PostgresFact]
        public async Task Clearing_a_batchs_dropbox_token_cache_empties_it()
        {
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.Dropbox, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = Domain("dropbox") });
            // Saves a token with a 3600 second lifetime. This clear goes through the tools client
            // with the project id and not through a web route.
            DropboxDatabaseHelper.SaveToken(configuration, "ann@example.com", "token", "bearer", "team", "refresh", 3600);
            Assert.NotNull(DropboxDatabaseHelper.GetToken(configuration, "ann@example.com"));

            var result = host.Tools.ClearCacheDropboxToken(new DomainToolsRequest { ProjectId = host.ProjectOf(configurationId) });

            Assert.True(result.Success, result.Status.Message);
            Assert.Null(DropboxDatabaseHelper.GetToken(configuration, "ann@example.com"));
        }

        [PostgresFact]
        public async Task Clearing_a_projects_google_vault_mappings_deletes_its_items_matters()
        {
            var domain = Domain("vault");
            var (configurationId, configuration) = await host.AddBatch(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleVault, MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration, GMailDomain = domain });
            host.Execute($"INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName) VALUES ('{configurationId}', 'ann@source.org', 'ann@{domain}')");
            // Matters are stored per import address; one is saved and counted before clearing.
            var vault = new GoogleVaultDbAccess(configuration);
            vault.SaveMatter(new InternalMatter(configuration, $"ann@{domain}") { Id = "matter-1", MatterId = "matter-1", Name = "Ann" });
            Assert.Single(vault.GetMatters($"ann@{domain}"));
            var client = await host.SignedIn();

            var response = await client.PostAsJsonAsync("/api/ProjectMaintenance/clear-google-vault-mappings", new { projectId = host.ProjectOf(configurationId) });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Empty(vault.GetMatters($"ann@{domain}"));
        }

        [PostgresFact]
        public async Task A_projects_google_spaces_are_deleted_from_its_destination()
        {
            // The service reads Google chat spaces from this folder; two are written, AAA and BBB.
            var spaces = Path.Combine(ToolsHost.GoogleRoot, "chat", "spaces");
            Directory.CreateDirectory(spaces);
            foreach (var id in new[] { "AAA", "BBB" })
            {
                File.WriteAllText(Path.Combine(spaces, id + ".json"), $"{{\"name\":\"spaces/{id}\",\"displayName\":\"Team {id}\"}}");
            }

            var domain = Domain("spaces");
            var (configurationId, _) = await host.AddBatch(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Office365,
                MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration,
                GMailDomain = domain,
                GMailAdminName = "admin@" + domain,
                ImportGoogleServiceAccountEmail = "migration@project.iam.gserviceaccount.com",
                GoogleImportAuthenticationMethod = GoogleAuthenticationMethod.JsonKey,
                ImportGoogleJsonPath = JsonKey()
            });

            // Asks to delete one existing space and one missing space. AAA is reported deleted and
            // its file removed, CCC is reported failed, and BBB is left alone.
            var result = host.Tools.DeleteGoogleSpaces(new DeleteGoogleSpaceRequest { ProjectId = host.ProjectOf(configurationId), Ids = ["spaces/AAA", "spaces/CCC"] });

            Assert.Equal([("spaces/AAA", true), ("spaces/CCC", false)], result.Value.DeletedSpaces.Select(s => (s.ItemId, s.Success)));
            Assert.False(File.Exists(Path.Combine(spaces, "AAA.json")));
            Assert.True(File.Exists(Path.Combine(spaces, "BBB.json")));
        }

        [PostgresFact]
        public async Task A_batchs_items_are_imported_from_its_google_source()
        {
            var domain = Domain("import");
            // The source directory holds two users plus the administrator.
            var (configurationId, client) = await GoogleSource(domain, 2);
            // An existing item maps user0 to "kept"; with overwrite false, the import must leave
            // it as is and add the others.
            host.Execute($"INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName) VALUES ('{configurationId}', 'user0@{domain}', 'kept')");

            var started = await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-source", new { configurationId, overwrite = false });
            // check-import-users returns true while the import runs; polling stops once it returns
            // false.
            await Until(async () => !await client.GetFromJsonAsync<bool>($"/api/BatchMigrationItems/check-import-users?configurationId={configurationId}"));

            Assert.Equal(HttpStatusCode.OK, started.StatusCode);
            Assert.Equal(ImportMigrationItemsState.Completed, host.Tools.CheckImportMigrationState(configurationId.ToString()).Value);
            // Sorted by export name: admin mapped to itself, user0 keeping its import name, and
            // user1 mapped to itself.
            Assert.Equal([$"admin@{domain}>admin@{domain}", $"user0@{domain}>kept", $"user1@{domain}>user1@{domain}"],
                host.Scalar<string[]>($"SELECT array_agg(ExportName || '>' || ImportName ORDER BY ExportName) FROM MigrationItems WHERE ConfigurationId = '{configurationId}'"));
        }

        [PostgresFact]
        public async Task A_batchs_items_are_imported_from_its_cloud_storage_bucket_with_its_connections_uploaded_key()
        {
            var client = await host.SignedIn();
            var (domain, bucket) = (Domain("bucket"), "archive-" + Guid.NewGuid().ToString("N"));
            // A user object as a Cloud Storage import leaves it in the bucket (users/<address>, with its id).
            var store = LocalStore.For(new Uri("https://storage.googleapis.com/"), "storage");
            // The object's path segments in the storage JSON API layout: b, the bucket, o, then
            // the object name.
            string[] user = ["b", bucket, "o", $"users/ann@{domain}"];
            // Object metadata carrying the id, then the object's content as the item's JSON
            // record.
            store.Write(user, new JObject { ["bucket"] = bucket, ["name"] = $"users/ann@{domain}", ["metadata"] = new JObject { ["x-gcs-Id"] = $"ann@{domain}" } });
            store.WriteMedia(user, Encoding.UTF8.GetBytes($"{{\"ImportName\":\"ann@{domain}\"}}"));
            // A fresh 2048-bit RSA key in PKCS#8 PEM, so the key file parses like a service
            // account key.
            var key = new JsonObject { ["type"] = "service_account", ["client_email"] = "reader@project.iam.gserviceaccount.com", ["private_key"] = System.Security.Cryptography.RSA.Create(2048).ExportPkcs8PrivateKeyPem() };
            // Uploads the key through the connection upload route; the returned relative path goes
            // into the source connection's settings.
            var upload = await (await ConnectionJobTests.Upload(client, "key.json", Encoding.UTF8.GetBytes(key.ToJsonString()), ".json", "Google")).Content.ReadFromJsonAsync<JsonElement>();
            var source = await Id(client.PostAsJsonAsync("/api/GoogleCloudConnections", new { name = bucket, connectionType = 0, settings = new { domainName = domain, jsonKeyPath = upload.GetProperty("relativePath").GetString(), googleAuthenticationMethod = 1, bucketName = bucket } }));
            var destination = await Id(client.PostAsJsonAsync("/api/Microsoft365Connections", new { name = "Tenant " + bucket, connectionType = 1, settings = new { adminUsername = "admin@contoso.example", domainName = "contoso.example", testUsername = "test@contoso.example", sharePointAdminUrl = "https://contoso-admin.sharepoint.com" } }));
            var project = (await (await client.PostAsJsonAsync("/api/ConnectionsProject/create-project", new { name = bucket, sourceConnectionId = source, destinationConnectionId = destination })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("projectId").GetString();
            // Creates a project from the two connections, then a batch in it; the route returns
            // the batch's configuration id.
            var configurationId = await (await client.PostAsJsonAsync("/api/ConnectionBatches/create-connection-batch", new { projectId = project, batchName = "Restore", sourceConnectionId = source, destinationConnectionId = destination, migrationItemsBatchType = 100 })).Content.ReadFromJsonAsync<Guid>();
            await client.PostAsJsonAsync("/api/BatchConfigSettings/save-source-settings", new { configurationId, sourceAdvancedSettings = new { pageSize = 100 } });

            await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-source", new { configurationId, overwrite = false });
            await Until(async () => !await client.GetFromJsonAsync<bool>($"/api/BatchMigrationItems/check-import-users?configurationId={configurationId}"));

            Assert.Equal(ImportMigrationItemsState.Completed, host.Tools.CheckImportMigrationState(configurationId.ToString()).Value);
            Assert.Equal([$"ann@{domain}"], host.Scalar<string[]>($"SELECT array_agg(ExportName) FROM MigrationItems WHERE ConfigurationId = '{configurationId}'"));
            // This batch did not come from AddBatch, so Dispose would not drop its database.
            // Clearing the pools first releases pooled connections to it.
            NpgsqlConnection.ClearAllPools();
            host.Execute($"DROP DATABASE \"{configurationId}\" WITH (FORCE)");
        }

        [PostgresFact]
        public async Task A_cancelled_item_import_stops_before_its_sources_users_are_all_stored()
        {
            // 2000 users plus the administrator, so most are still unstored when the import is
            // cancelled after its first row.
            var (configurationId, client) = await GoogleSource(Domain("cancel"), 2000);

            await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-source", new { configurationId, overwrite = false });
            // Waits for at least one stored item, so the cancel reaches an import that is already
            // running.
            await Until(() => Task.FromResult(host.Scalar<long>($"SELECT count(*) FROM MigrationItems WHERE ConfigurationId = '{configurationId}'") > 0));
            host.Tools.CancelImportMigrationItems(configurationId.ToString());
            await Until(async () => !await client.GetFromJsonAsync<bool>($"/api/BatchMigrationItems/check-import-users?configurationId={configurationId}"));

            Assert.Equal(ImportMigrationItemsState.None, host.Tools.CheckImportMigrationState(configurationId.ToString()).Value);
            // Of the 2001 source users, between 1 and 1999 are stored, and the state returns to
            // None instead of Completed.
            Assert.InRange(host.Scalar<long>($"SELECT count(*) FROM MigrationItems WHERE ConfigurationId = '{configurationId}'"), 1L, 1999L);
        }

        // A batch from a Google Workspace source, whose directory (the stand-in's folder) holds the
        // given number of users of the domain and its administrator.
        private async Task<(Guid, HttpClient)> GoogleSource(string domain, int users)
        {
            // The folder is wiped first, so only this call's users are listed even if an earlier
            // test wrote others.
            var folder = Path.Combine(ToolsHost.GoogleRoot, "directory", "users");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            Directory.CreateDirectory(folder);
            foreach (var user in Enumerable.Range(0, users).Select(i => "user" + i).Append("admin"))
            {
                // Each user's id joins the domain and user name, and every user shares one
                // customer id.
                File.WriteAllText(Path.Combine(folder, $"{domain}-{user}.json"), $"{{\"id\":\"{domain}-{user}\",\"primaryEmail\":\"{user}@{domain}\",\"customerId\":\"C01\"}}");
            }

            // The export side signs in with a key file from JsonKey, and the destination gets its
            // own fresh domain.
            var (configurationId, _) = await host.AddBatch(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = MigrationPlatformImport.GoogleAppsMigration,
                GoogleExportDomain = domain,
                GoogleExportAdminName = "admin@" + domain,
                ExportGoogleServiceAccountEmail = "migration@project.iam.gserviceaccount.com",
                GoogleExportAuthenticationMethod = GoogleAuthenticationMethod.JsonKey,
                GoogleCloudStorageAuthenticationMethodExport = GoogleAuthenticationMethod.JsonKey,
                GoogleCloudStorageJsonKeyPathExport = JsonKey(),
                GMailDomain = Domain("destination")
            });
            return (configurationId, await host.SignedIn());
        }

        // A service account's key file as Google gives it (its private key is this test's own).
        private static string JsonKey()
        {
            // Each key goes in a new file under the Google folder, which is created first in case
            // it does not exist yet.
            var path = Path.Combine(ToolsHost.GoogleRoot, Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(ToolsHost.GoogleRoot);
            File.WriteAllText(path, new JsonObject { ["type"] = "service_account", ["private_key"] = System.Security.Cryptography.RSA.Create(2048).ExportPkcs8PrivateKeyPem() }.ToJsonString());
            return path;
        }

        /// <summary>
        /// Polls every 20 ms and fails the test once 60 seconds have passed; a condition met on the
        /// last check still returns normally.
        /// </summary>
        private static async Task Until(Func<Task<bool>> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out.");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Gives a unique domain per call, for example "drive" followed by 32 hex digits and
        /// ".org", so batches and their databases do not clash across tests.
        /// </summary>
        private static string Domain(string name) => $"{name}{Guid.NewGuid():N}.org";

        /// <summary>
        /// Awaits a create request and reads the id from its JSON body.
        /// </summary>
        private static async Task<int> Id(Task<HttpResponseMessage> created) => (await (await created).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

        private async Task<JsonElement> TestConnection(HttpClient client, string name, int port, string password)
        {
            // Creates an IMAP connection with the given test credentials and starts a connection
            // test. It then polls the test by id every 200 ms until completed, failing after 60
            // seconds with the last result.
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
