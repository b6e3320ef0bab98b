/*
 * Runs the migration service with extra settings and drives its primary-service jobs through the
 * same gRPC clients the web API uses, then checks each job's effects in the database, on disk, in
 * Redis, over SMTP and over HTTP. PrimaryServiceProcess builds an SmtpListener and a
 * LocalApiServer before the base constructor starts the process, because their port and address go
 * into the service's command line and environment. SmtpListener accepts connections on a
 * background task and keeps every parsed mail in a list under a lock, which WaitForMessage polls.
 * The tests share one service through the class fixture, so each test makes its own batch with
 * fresh ids, and several drop the per-batch databases and folders they create.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dapper;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Tests.DataAccess;
using MelveVia.Tests.Programs;
using MimeKit;
using Stubs.GoogleApis;
using Xunit;

namespace MelveVia.Tests.Service
{
    // The migration service with its e-mail notifications sent to an SMTP listener of the test's own,
    // and Google's services from the stand-ins' folder of its own, its Cloud Storage served there
    // by the stand-in's server (STORAGE_EMULATOR_HOST).
    public sealed class PrimaryServiceProcess : MigrationServiceProcess
    {
        /// <summary>
        /// Created once when the type is first used, not once per instance. The key file written by
        /// the upload test and the storage server's bucket folders both live here. Dispose deletes
        /// the folder recursively.
        /// </summary>
        public static readonly string GoogleRoot = Directory.CreateTempSubdirectory("primary-google-").FullName;

        /// <summary>
        /// Constructor arguments are evaluated before the base constructor runs. That way the SMTP
        /// listener is already accepting, and the storage server already has its address, when the
        /// service process starts. The storage server answers for the Cloud Storage host name on a
        /// free port and keeps its files under GoogleRoot.
        /// </summary>
        public PrimaryServiceProcess() : this(new SmtpListener(), new LocalApiServer(new LocalStorageApi(), "storage.googleapis.com", ServiceControllerProcess.FreePort(), GoogleRoot))
        {
        }

        /// <summary>
        /// The base receives two environment variables for the Google libraries and three
        /// notification settings. These point mail at the loopback listener's port, and the sender
        /// address set here is the one the schedule test expects as From.
        /// </summary>
        private PrimaryServiceProcess(SmtpListener smtp, LocalApiServer storage) : base(
            new Dictionary<string, string> { ["GOOGLE_APIS_LOCAL_ROOT"] = GoogleRoot, ["STORAGE_EMULATOR_HOST"] = storage.Address },
            "--NotificationConfiguration:SmtpHost=127.0.0.1", "--NotificationConfiguration:SmtpPort=" + smtp.Port, "--NotificationConfiguration:SenderAddress=service@example.com")
        {
            // These are assigned only after the base has started the service and seen its
            // secondary report. Mail sent before this point is not lost, because the listener has
            // been accepting since its own constructor.
            Smtp = smtp;
            Storage = storage;
        }

        public SmtpListener Smtp { get; }

        public LocalApiServer Storage { get; }

        // A batch's configuration as the engine saves it, between the given platforms, as the web
        // API stores it, with its stores on this test's database server.
        public Configuration SaveConfiguration(Guid configurationId, MigrationPlatformExport source, MigrationPlatformImport destination, Action<Configuration> settings)
        {
            // Builds the same configuration as the base overload, but lets the caller change it
            // before it is saved. It returns the configuration so the test can read the batch's
            // stores through the engine classes with exactly the settings the service loads.
            var configuration = new Configuration
            {
                ApplicationName = configurationId.ToString(), ConfigurationName = "Batch", MigrationPlatform = source, MigrationPlatformImport = destination,
                SqlConnectionString = Database.ConnectionString, DatabaseProvider = DatabaseProvider.Postgre
            };
            // The callback runs before serialising, so everything it sets is in the saved XML,
            // including LocalStores clearing the connection string.
            settings(configuration);
            using var stream = new MemoryStream();
            configuration.SaveXml(stream);
            using var connection = Database.ConnectionFactory.CreateConnection();
            // Replaces the placeholder XML that AddBatch inserted. If no row has this id, the
            // UPDATE changes nothing and raises no error.
            connection.Execute("UPDATE Configurations SET Configuration = @xml WHERE Id = @configurationId",
                new { xml = Encoding.UTF8.GetString(stream.ToArray()), configurationId });
            return configuration;
        }

        // The batch's stores local (the engine's default provider, no server), as the web API's
        // batches have them.
        public static void LocalStores(Configuration configuration)
        {
            // With no connection string, the provider is reset to whatever a new Configuration
            // defaults to. The test therefore never names the local provider itself.
            configuration.SqlConnectionString = null;
            configuration.DatabaseProvider = new Configuration().DatabaseProvider;
        }

        public override void Dispose()
        {
            // The service is killed and its database dropped first, so it cannot still be talking
            // to the SMTP listener or the storage server when they stop. Only then is the shared
            // folder removed.
            base.Dispose();
            Smtp.Dispose();
            Storage.Dispose();
            Directory.Delete(GoogleRoot, true);
        }
    }

    // A plain SMTP server on a free local port: it takes every mail and keeps it.
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port. Port reads the real one back after
        /// Start.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// Every access takes a lock on this list, because Serve adds to it from pool threads while
        /// WaitForMessage reads it from the test thread.
        /// </summary>
        private readonly List<MimeMessage> _messages = [];

        public SmtpListener()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // The accept loop runs unobserved and ends when Stop makes the pending accept throw.
            _ = Task.Run(AcceptAsync);
        }

        public int Port { get; }

        /// <summary>
        /// Polls every 100 ms for up to 30 seconds and returns the first kept mail that matches.
        /// Mail is never removed, so a later wait with the same predicate would return the earlier
        /// message. For that reason the schedule test waits on two different subjects.
        /// </summary>
        public MimeMessage WaitForMessage(Func<MimeMessage, bool> match)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                lock (_messages)
                {
                    if (_messages.FirstOrDefault(match) is { } message)
                    {
                        return message;
                    }
                }

                // The deadline is checked only after a miss, so a mail that is present at the
                // deadline is still returned.
                Assert.True(DateTime.UtcNow < end, "No such mail arrived.");
                Thread.Sleep(100);
            }
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Any failure to accept ends the loop, including the exception raised once
                    // Dispose stops the listener.
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // Each connection gets its own task, so a client that is still sending does not
                // hold up the next accept.
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Speaks just enough SMTP for a client to deliver: a greeting, 250 for HELO/EHLO, a DATA
        /// exchange, and 221 for QUIT. Every other command, such as MAIL or RCPT, gets a plain 250.
        /// Envelope addresses are not kept, so tests read recipients from the message headers.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using var _ = client;
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            // SMTP lines end in CRLF. AutoFlush sends each reply before the next read, without
            // which the client would wait forever for it.
            using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost SMTP");
            while (reader.ReadLine() is { } line)
            {
                // Only the first word counts, upper-cased, so a line like "mail from:<x>" becomes
                // MAIL and falls through to the 250 OK branch.
                var command = line.Split(' ')[0].ToUpperInvariant();
                if (command is "EHLO" or "HELO")
                {
                    writer.WriteLine("250 localhost");
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 go on");
                    var data = new StringBuilder();
                    // Collects lines until a line holding only a dot. If the connection closes
                    // first, whatever arrived so far is still parsed and kept.
                    while (reader.ReadLine() is { } dataLine && dataLine != ".")
                    {
                        // Undoes dot-stuffing: a line sent as "..x" is stored as ".x". Every line
                        // gets its CRLF back.
                        data.Append(dataLine.StartsWith("..") ? dataLine[1..] : dataLine).Append("\r\n");
                    }

                    lock (_messages)
                    {
                        // MimeKit parses the ASCII bytes while the lock is held, so a waiting test
                        // never sees a half-added message.
                        _messages.Add(MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data.ToString()))));
                    }

                    writer.WriteLine("250 kept");
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    // Returning disposes the writer, reader, stream and client, which closes the
                    // connection.
                    return;
                }
                else
                {
                    writer.WriteLine("250 OK");
                }
            }
        }

        /// <summary>
        /// Stopping the listener ends AcceptAsync. Connections already being served keep running
        /// until their client quits or disconnects.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }

    // The primary service's jobs that the web API and the engine hand it: token saves, reports,
    // the history export, readiness scans, co-existence, large file uploads, e-mail notifications.
    [Collection(nameof(MigrationServiceProcess))]
    public sealed class PrimaryServiceJobTests(PrimaryServiceProcess service) : IClassFixture<PrimaryServiceProcess>
    {
        /// <summary>
        /// The template's subject placeholder is filled with the project's Domain, which AddBatch
        /// sets. Its Address field lists two recipients separated by a semicolon, and the test
        /// expects them split into two To mailboxes, in order.
        /// </summary>
        [PostgresFact]
        public async Task A_project_schedule_summary_is_mailed_from_its_template_and_a_reloaded_template_is_used()
        {
            var (_, projectId, configurationId) = service.AddBatch("anna@example.com");
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            connection.Execute("INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES (@configurationId, 1, '{}')", new { configurationId });
            // RETURNING Id gives the new template's id. The reload step later needs it.
            var templateId = connection.ExecuteScalar<int>(@"INSERT INTO EmailNotifications (ProjectId, Enable, Type, Address, Subject, Body)
VALUES (@projectId, true, 3, 'ops@example.com; lead@example.com', 'Schedule of {{ project }}', '<p>{{schedule}}</p>') RETURNING Id", new { projectId });
            var emails = service.Clients.BuildEmailNotificationsClientService();

            await emails.ProjectScheduleSummarySendEmail(projectId);

            var mail = service.Smtp.WaitForMessage(m => m.Subject == "Schedule of example.com");
            Assert.Equal(["ops@example.com", "lead@example.com"], mail.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("service@example.com", mail.From.Mailboxes.Single().Address);
            // The schedule placeholder is rendered as the batch's configuration name followed by
            // its schedule type.
            Assert.Contains("<p>Batch: WhenSpecificMigrationCompleted</p>", mail.HtmlBody);

            // Only the row is changed here. ReloadEmailTemplate then asks the service to read it
            // again, and the second summary must carry the new subject. A distinct subject is
            // needed because the listener keeps the first mail too.
            connection.Execute("UPDATE EmailNotifications SET Subject = 'Plan of {{ project }}' WHERE Id = @templateId", new { templateId });
            await emails.ReloadEmailTemplate(templateId);
            await emails.ProjectScheduleSummarySendEmail(projectId);

            service.Smtp.WaitForMessage(m => m.Subject == "Plan of example.com");
        }

        [PostgresFact]
        public async Task A_delegated_Microsoft_Graph_token_is_saved_for_the_batch_destination_connection()
        {
            var (customerId, _, configurationId) = service.AddBatch("anna@example.com");
            // A multi-server batch with a destination connection id and a key set. The token below
            // is stored against this saved configuration.
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleApps, MigrationPlatformImport.Office365, c =>
            {
                c.MultiServerMigration = true;
                c.DestinationConnectionId = 7;
                c.Key = "batch key";
            });

            // The JSON has the shape of an OAuth token response and is saved under the name
            // delegated-1.
            await service.Clients.BuildPrimaryMigrationServiceClient().MicrosoftGraphTokenOAuth2Save(customerId.ToString(), configurationId.ToString(), "delegated-1",
                "{\"access_token\":\"at-1\",\"refresh_token\":\"rt-1\",\"expires_in\":3600,\"scope\":\"Files.Read.All\",\"token_type\":\"Bearer\"}");

            // Read back through the engine's provider, on the Postgres repository, for the
            // destination side and the same name. Only the refresh token and scope are compared.
            var token = new MicrosoftGraphTokenProvider(new RepositoryFactoryPostgre()).GetToken(configuration, PlatformType.Destination, "delegated-1");
            Assert.Equal(("rt-1", "Files.Read.All"), (token.RefreshToken, token.Scope));
        }

        [PostgresFact]
        public async Task A_Dropbox_administrator_token_is_saved_into_the_batch_token_cache()
        {
            var (customerId, _, configurationId) = service.AddBatch("anna@example.com");
            // LocalStores puts the token cache in the batch's local store, which
            // DropboxDatabaseHelper then reads with the same configuration.
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.Dropbox, MigrationPlatformImport.AzureStorage, PrimaryServiceProcess.LocalStores);

            await service.Clients.BuildPrimaryMigrationServiceClient().OAuth2Save(customerId.ToString(), configurationId.ToString(), "admin@example.com",
                "{\"access_token\":\"at-2\",\"refresh_token\":\"rt-2\",\"expires_in\":14400,\"team_id\":\"team-2\",\"token_type\":\"bearer\"}");

            var token = DropboxDatabaseHelper.GetToken(configuration, "admin@example.com");
            Assert.Equal(("at-2", "rt-2", "team-2"), (token.AccessToken, token.RefreshToken, token.TeamId));
            // expires_in is 14400 seconds, which is four hours. The check accepts an expiry
            // anywhere from three to four hours after the time of the assertion.
            Assert.InRange(token.ExpiredAtUtc, DateTime.UtcNow.AddHours(3), DateTime.UtcNow.AddHours(4));
        }

        [PostgresFact]
        public async Task Microsoft_Graph_device_flow_data_is_saved_for_the_batch()
        {
            var (customerId, _, configurationId) = service.AddBatch("anna@example.com");
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.Office365, PrimaryServiceProcess.LocalStores);

            // The JSON names its message field with a capital M. Only the device and user codes
            // are checked afterwards.
            await service.Clients.BuildPrimaryMigrationServiceClient().SaveMicrosoftGraphDeviceFlowData(customerId.ToString(), configurationId.ToString(),
                "{\"device_code\":\"dc-3\",\"user_code\":\"UC3\",\"Message\":\"Open the page and enter UC3\"}");

            var data = new MicrosoftGraphDeviceFlowOAuthCache(configuration);
            // Load returns true only if data is found for the configuration id as key.
            Assert.True(data.Load(configurationId.ToString()));
            Assert.Equal(("dc-3", "UC3"), (data.DeviceCode, data.UserCode));
        }

        [PostgresFact]
        public async Task The_migration_history_of_an_import_domain_is_exported_from_Redis_into_the_batch_history_store()
        {
            var (customerId, projectId, configurationId) = service.AddBatch("anna@example.com");
            // GMailDomain matches the ImportDomain in the request. That match is how the service
            // finds this batch among the project's batches. History is kept in Sqlite for a
            // multi-server batch.
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps, c =>
            {
                c.GMailDomain = "history.example.com";
                c.MultiServerMigration = true;
                c.MigrationHistoryLocation = DatabasePlatform.Sqlite;
            });
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            // The batch's own database, as its run leaves it.
            connection.Execute($"CREATE DATABASE \"{configurationId}\"");
            // Redis on the local default port, database 0. The key comes from the same helper the
            // engine uses for this configuration and user.
            using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1");
            var key = MigrationHistoryHelper.GetKey(configuration, "anna@example.com");
            redis.GetDatabase(0).ListRightPush(key, [new MigrationHistoryCache { Id = "item-1", Hash = "h1" }.GetBytes(), new MigrationHistoryCache { Id = "item-2", Hash = "h2" }.GetBytes()]);
            var client = service.Clients.BuildPrimaryMigrationServiceClient();

            await client.ExportMigrationHistoryFromRedisToSqlite(new ExportMigrationHistoryRequest { CustomerId = customerId, ProjectId = projectId, ImportDomain = "history.example.com" });

            var end = DateTime.UtcNow.AddSeconds(60);
            ExportMigrationHistoryFromRedisToSqliteState state;
            // Polls every 100 ms until the state leaves InProgress or 60 seconds pass. After a
            // timeout, state can still be InProgress, and the Success assertion then fails.
            while ((state = await client.CheckExportMigrationHistoryStateAsync()) == ExportMigrationHistoryFromRedisToSqliteState.InProgress && DateTime.UtcNow < end)
            {
                await Task.Delay(100);
            }

            // The Redis key is deleted before the assertions, so it is removed whether or not they
            // pass.
            redis.GetDatabase(0).KeyDelete(key);
            Assert.Equal(ExportMigrationHistoryFromRedisToSqliteState.Success, state);
            var history = new MigrationHistoryCache(configuration, "anna@example.com", "item-2");
            // Only the second pushed entry is looked up, and its hash must survive the export.
            Assert.True(history.Load("item-2"));
            Assert.Equal("h2", history.Hash);
            // WITH (FORCE) ends any sessions still open on the database, so the drop does not wait
            // on the service.
            connection.Execute($"DROP DATABASE \"{configurationId}\" WITH (FORCE)");
        }

        [PostgresFact]
        public async Task A_batch_migration_report_is_made_from_its_statistics_into_its_reports_and_its_latest_archive()
        {
            var (_, _, configurationId) = service.AddBatch("anna@example.com", "bert@example.com");
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps,
                c => c.GMailDomain = "report.example.com");
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            // The batch's own database with its users' statistics, and its archived run, as its run leaves them.
            connection.Execute($"CREATE DATABASE \"{configurationId}\"");
            // forceNonLocal makes the store write to the batch's server database rather than a
            // local file. The report job reads from that database.
            var statisticsStore = DbAccessFactory.Create(configuration, typeof(UserStatistics), forceNonLocal: true);
            // Two users with 3 and 5 imported mails. The report must list both.
            foreach (var (user, mails) in new[] { ("anna@example.com", 3), ("bert@example.com", 5) })
            {
                statisticsStore.Save(new UserStatistics(configuration, false) { UserId = user, EmailImportSuccess = mails });
            }

            // A random id between one million and int.MaxValue, so this archive row and its folder
            // are unlikely to meet another test's on the shared database.
            var archiveId = Random.Shared.Next(1_000_000, int.MaxValue);
            connection.Execute("INSERT INTO Archives (Id, ConfigurationId, StartDate) VALUES (@archiveId, @configurationId, now())", new { archiveId, configurationId });

            // Returns once the job is handed over. The report itself appears later, which is why
            // the next step waits for its row.
            await service.Clients.BuildPrimaryMigrationServiceClient().GenerateReportProcessingMigration(configurationId.ToString(), string.Empty);

            service.WaitFor(() => connection.ExecuteScalar<int>("SELECT COUNT(*) FROM ConfigurationReports WHERE ConfigurationId = @configurationId AND ReportType = 0",
                new { configurationId }) == 1, "the report");
            // No ReportType filter is needed, because this fresh configuration has just the one
            // report found above.
            var report = connection.ExecuteScalar<byte[]>("SELECT ReportData FROM ConfigurationReports WHERE ConfigurationId = @configurationId", new { configurationId });
            using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(report));
            var statistics = new StreamReader(zip.GetEntry("UserStatistics.csv")!.Open()).ReadToEnd();
            Assert.Contains("anna@example.com", statistics);
            Assert.Contains("bert@example.com", statistics);
            // One ItemResultExport file per user, compared after sorting by name.
            Assert.Equal(["ItemResultExport-anna@example.com.csv", "ItemResultExport-bert@example.com.csv"], zip.Entries.Select(e => e.Name).Where(n => n.StartsWith("ItemResultExport-")).Order());
            // Computes where the archive with this id is stored on this machine.
            var archiveFolder = new MelveVia.Migrate.Migration.Core.Windows.StorageLocationManager.WindowsStorageLocationManager().GetArchivesFolder(archiveId);
            // The report's files go into the archive after the report is saved.
            service.WaitFor(() => Directory.Exists(archiveFolder) && Directory.GetFiles(archiveFolder).Length == zip.Entries.Count, "the archive's files");
            // Every file in the archive folder has the name of a zip entry, and the counts match.
            Assert.Equal(zip.Entries.Select(e => e.Name).Order(), Directory.GetFiles(archiveFolder).Select(Path.GetFileName).Order());
            Directory.Delete(archiveFolder, true);
            connection.Execute($"DROP DATABASE \"{configurationId}\" WITH (FORCE)");
        }

        [PostgresFact]
        public async Task A_failed_items_report_lists_the_failed_imports_a_file_a_user()
        {
            var (_, _, configurationId) = service.AddBatch("anna@example.com");
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps, _ => { });
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            // The batch's own database with the failed imports, as its run leaves them.
            connection.Execute($"CREATE DATABASE \"{configurationId}\"");
            // As in the report test, failures are written to the batch's server database.
            var failures = DbAccessFactory.Create(configuration, typeof(ItemResultImportFailure), forceNonLocal: true);
            foreach (var id in new[] { "mail-1", "mail-2" })
            {
                failures.Save(new ItemResultImportFailure(configuration, "anna@example.com") { Id = id, Code = ItemResult.RESULT_FAILURE });
            }

            await service.Clients.BuildPrimaryMigrationServiceClient().GenerateFailureItemsReport(configurationId.ToString(), string.Empty);

            service.WaitFor(() => connection.ExecuteScalar<int>("SELECT COUNT(*) FROM ConfigurationReports WHERE ConfigurationId = @configurationId AND ReportType = 1",
                new { configurationId }) == 1, "the report");
            var report = connection.ExecuteScalar<byte[]>("SELECT ReportData FROM ConfigurationReports WHERE ConfigurationId = @configurationId", new { configurationId });
            using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(report));
            // Assert.Single fails unless the zip holds exactly one entry, which is one file for
            // the single user with failures.
            var rows = new StreamReader(Assert.Single(zip.Entries).Open()).ReadToEnd();
            Assert.Equal("ItemResultImportFailure-anna@example.com.csv", zip.Entries[0].Name);
            Assert.Contains("mail-1", rows);
            Assert.Contains("mail-2", rows);
            connection.Execute($"DROP DATABASE \"{configurationId}\" WITH (FORCE)");
        }

        [PostgresFact]
        public async Task A_large_file_is_uploaded_into_the_batch_bucket_and_its_signed_link_comes_with_the_end_event()
        {
            var (_, _, configurationId) = service.AddBatch("anna@example.com");
            // The storage service account's key, with which the link is signed.
            var key = Path.Combine(PrimaryServiceProcess.GoogleRoot, "uploader.p12");
            using (var rsa = System.Security.Cryptography.RSA.Create(2048))
            {
                var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=uploader", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                File.WriteAllBytes(key, request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, "notasecret"));
            }

            service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleCloudStorage, c =>
            {
                c.GoogleCloudStorageBucketNameImport = "bucket-1";
                c.GoogleCloudStorageServiceAccountEmailImport = "uploader@project.example.com";
                c.GoogleCloudStoragePrivateKeyPathImport = key;
                // The bucket settings come first, then local stores. The upload job reads the
                // saved configuration through its lookup key.
                PrimaryServiceProcess.LocalStores(c);
            });
            var file = Path.GetTempFileName();
            var content = Encoding.UTF8.GetBytes("anna@example.com,bert@example.com");
            File.WriteAllBytes(file, content);
            // The web API's callbacks, at the address the web API writes into the master registry.
            using var web = new HttpListener();
            // Callbacks go to this port. The service takes the address from the master registry,
            // not from its own settings.
            var port = ServiceControllerProcess.FreePort();
            web.Prefixes.Add($"http://127.0.0.1:{port}/");
            web.Start();
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            // The UPDATE has no WHERE clause, so every registry row gets this address. The finally
            // block sets them back to NULL.
            connection.Execute("UPDATE MasterRegistry SET PrimaryServiceUrl = @url", new { url = $"127.0.0.1:{port}" });
            var client = service.Clients.BuildPrimaryMigrationServiceClient();

            try
            {
                // The call returns at once with an InProgress status and an id. The end of the
                // upload is reported later by the callback.
                var status = await client.UploadLargeFile(new UploadLargeFileRequest { LookUpKey = configurationId.ToString(), FilePath = file, FileName = "users.zip", DeleteFileAfterUpload = true });
                Assert.Equal((LargeFileUploadState.InProgress, "users.zip"), (status.State, status.FileName));
                // Waits up to 60 seconds for the service's HTTP call. If none arrives, a
                // TimeoutException fails the test.
                var callback = await web.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(60));
                var ended = System.Text.Json.JsonDocument.Parse(new StreamReader(callback.Request.InputStream).ReadToEnd()).RootElement;
                // The response is closed before the assertions, so the service's request completes
                // whatever happens next.
                callback.Response.Close();

                Assert.Equal("/api/Command/largefileuploadcompleted", callback.Request.Url!.AbsolutePath);
                Assert.Equal(status.Id, ended.GetProperty("Id").GetGuid());
                // The service's log is passed as the assertion message, so a failed upload shows
                // why it failed.
                Assert.True(ended.GetProperty("State").GetInt32() == (int)LargeFileUploadState.Success, service.Output);
                var link = new Uri(ended.GetProperty("SignedUrl").GetString()!);
                // The signed link points at bucket/upload id/file name, so each upload gets its
                // own object path.
                Assert.Equal($"/bucket-1/{status.Id}/users.zip", link.AbsolutePath);
                Assert.Contains("uploader%40project.example.com", link.Query);
                Assert.Contains("X-Goog-Signature=", link.Query);
                // The storage server keeps object content under storage/b/bucket name, in files
                // ending in .media. The upload id in the path picks this upload's file.
                var uploaded = Directory.GetFiles(Path.Combine(PrimaryServiceProcess.GoogleRoot, "storage", "b", "bucket-1"), "*.media", SearchOption.AllDirectories);
                Assert.Equal(content, File.ReadAllBytes(Assert.Single(uploaded, f => f.Contains(status.Id.ToString()))));
                // DeleteFileAfterUpload was set, so the service removed the source file.
                Assert.False(File.Exists(file));
            }
            finally
            {
                connection.Execute("UPDATE MasterRegistry SET PrimaryServiceUrl = NULL");
                // File.Delete does nothing if the service has already removed the file.
                File.Delete(file);
            }

            // An unknown lookup key matches no batch, and the call fails with an RpcException.
            await Assert.ThrowsAsync<global::Grpc.Core.RpcException>(() => client.UploadLargeFile(new UploadLargeFileRequest { LookUpKey = Guid.NewGuid().ToString(), FilePath = file, FileName = "users.zip" }));
        }

        [PostgresFact]
        public async Task A_co_existence_set_up_records_its_domain_pair_state_and_stops()
        {
            var (customerId, projectId, configurationId) = service.AddBatch("anna@example.com");
            var certificate = Path.GetTempFileName();
            File.WriteAllBytes(certificate, [1, 2, 3]);
            service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.Office365, c =>
            {
                c.GoogleExportDomain = "gmail.example.com";
                c.ExchangeWsDomainName = "example.com";
                c.MicrosoftGraphClientId = "app-1";
                // The certificate path must point to a file, which is created just above.
                c.MicrosoftGraphPfxCertificatePath = certificate;
            });
            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            using var connection = service.Database.ConnectionFactory.CreateConnection();

            // The domain pair id is the export domain, an underscore, and the destination domain.
            // The test waits on that row and on the matching log line.
            await client.StartOfficeCoExistenceProcess(new StartOfficeCoExistence { CustomerId = customerId, ProjectId = projectId, ConfigurationId = configurationId });

            // Its PowerShell scripts are not in the repository, so the first step fails: the pair
            // is Idle again, with no completion date.
            service.WaitFor(() => service.Output.Contains("Co-existence of gmail.example.com_example.com failed")
                && connection.ExecuteScalar<int>("SELECT Status FROM OfficeCoExistence WHERE Id = 'gmail.example.com_example.com'") == 0, "the set-up to end");
            // Both the status and the missing completion date are read in one row.
            Assert.Equal((0, (DateTime?)null), connection.QuerySingle<(int, DateTime?)>("SELECT Status, CompletedOn FROM OfficeCoExistence WHERE Id = 'gmail.example.com_example.com'"));

            // Stopping is keyed by configuration id alone.
            await client.StopOfficeCoExistenceProcess(new StopOfficeCoExistence { ConfigurationId = configurationId });
            // Starting for a new batch whose configuration was never saved through
            // SaveConfiguration ends in an RpcException.
            await Assert.ThrowsAsync<global::Grpc.Core.RpcException>(() => client.StartOfficeCoExistenceProcess(new StartOfficeCoExistence { ConfigurationId = service.AddBatch("bert@example.com").ConfigurationId }));
        }

        [PostgresFact]
        public async Task A_readiness_scan_stores_its_tests_by_group_and_completes_with_its_result_file()
        {
            var (customerId, _, configurationId) = service.AddBatch("anna@source.example.com");
            service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps, c =>
            {
                PrimaryServiceProcess.LocalStores(c);
                c.GoogleExportDomain = "source.example.com";
                c.GMailDomain = "source.example.com";
                // Negating the default makes sure the setting differs from a new Configuration,
                // whatever that default is.
                c.UseMyContacts = !new Configuration().UseMyContacts;
                c.DocumentsMigrationType = DocumentMigrationType.Drive;
                // The single user migrates to the same name on both sides. That triggers the
                // same-user check asserted below.
                c.UserConfigurations.Add(new UserConfiguration(c) { ExportName = "anna", ImportName = "anna" });
            });
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            // The scan updates this row, which the test inserts first.
            connection.Execute("INSERT INTO MigrationReadiness (ConfigurationId, ImportDomain, Status) VALUES (@configurationId, 'source.example.com', 60)", new { configurationId });

            await service.Clients.BuildPrimaryMigrationServiceClient().StartMigrationReadinessScan(new MigrationReadinessScanRequest
            {
                Id = "scan-1", ConfigurationId = configurationId, CustomerId = customerId
            });

            // Polls the row's IsCompleted flag for up to 60 seconds, as WaitFor does.
            service.WaitFor(() => connection.ExecuteScalar<bool>("SELECT IsCompleted FROM MigrationReadiness WHERE ConfigurationId = @configurationId", new { configurationId }),
                "the scan to complete");
            var entry = connection.QuerySingle<(int Status, long Warnings, string ResultsPath)>(
                "SELECT Status, Warnings, ResultsPath FROM MigrationReadiness WHERE ConfigurationId = @configurationId", new { configurationId });
            // ValidatorType is read as Group. Ordering by Id keeps the tests in the order the scan
            // stored them, which the group-1 title check depends on.
            var tests = connection.Query<(int Group, string Title, string Message, int Status)>(
                "SELECT ValidatorType, Title, Message, Status FROM MigrationReadinessTests WHERE ConfigurationId = @configurationId ORDER BY Id", new { configurationId }).ToList();

            // Settings: the contacts setting changed from its default (Info); the source and
            // destination users can't be read here (Google is not reached): failed tests; the
            // batch migrates anna to herself (the same-user check fails); Drive's checks fail.
            Assert.Equal(20, entry.Status);
            // A settings-group entry for the changed contacts setting, whose message starts with
            // the setting's name.
            Assert.Contains(tests, t => t is { Group: 0, Status: 0 } && t.Title == "Settings_Prefix_Contact: Settings_UseMyContacts" && t.Message.StartsWith("UseMyContacts = "));
            // Exactly two group-1 tests, source data before destination data, and both are failed
            // below.
            Assert.Equal(["ReadinessSourceData", "ReadinessDestinationData"], tests.Where(t => t.Group == 1).Select(t => t.Title));
            Assert.All(tests.Where(t => t.Group == 1), t => Assert.Equal(30, t.Status));
            Assert.Contains(tests, t => t is { Group: 2, Title: "ReadinessSameUser", Message: "UserCheckSameUser_Failed", Status: 30 });
            Assert.Equal(3, tests.Count(t => t.Group == 4));
            // Only checks that this bit of the Warnings mask is set.
            Assert.NotEqual(0, entry.Warnings & (1 << 14));
            Assert.Contains("ReadinessSameUser", File.ReadAllText(entry.ResultsPath));
            // The results folder also holds a CSV file for the same-account check.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(entry.ResultsPath)!, "UserCheckSameAccount.csv")));
        }
    }
}
