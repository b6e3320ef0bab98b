using System.Data.SQLite;
using System.IO.Compression;
using Dapper;
using Grpc.Core;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.MigrationProcess.Service;
using MelveVia.Tests.DataAccess;
using Newtonsoft.Json;
using ObbeNo.Common.Models;
using ObbeNo.Domain.Models.Scheduling;
using ObbeNo.MasterService.EnvironmentScan;
using ObbeNo.ResultsProvider;
using Xunit;

namespace MelveVia.Tests.Service
{
    // One test a job of the migration service, over its gRPC ports.
    [Collection(nameof(MigrationServiceProcess))]
    public sealed class ServiceJobTests(MigrationServiceProcess service) : IClassFixture<MigrationServiceProcess>
    {
        [PostgresFact]
        public async Task The_service_sets_up_its_database_and_its_secondary_reports_to_the_primary()
        {
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            Assert.True(connection.ExecuteScalar<int>("SELECT COUNT(*) FROM SchemaVersions") > 0);

            var server = Assert.Single(await service.Clients.BuildPrimaryMigrationServiceClient().GetConnectedServers());
            Assert.Equal((Environment.MachineName, SecondaryServiceStatus.Ok, 0), (server.MachineName, server.Status, server.RunningMigrationsCount));
        }

        [PostgresFact]
        public async Task A_started_migration_waits_for_a_secondary_with_room_and_stops()
        {
            var (_, _, configurationId) = service.AddBatch("anna@example.com", "bert@example.com");
            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            var migrationId = configurationId.ToString();

            Assert.True(await client.Start(new StartMigrationRequest { MigrationId = migrationId }));
            Assert.Equal(MigrationProcessState.PreparingData, await client.GetMigrationProcessState(migrationId));
            Assert.Contains(migrationId, (await client.GetRunningOverallMigrations()).Keys);
            Assert.False(await client.Start(new StartMigrationRequest { MigrationId = migrationId }));

            await client.Stop(migrationId);

            var info = await client.GetMigrationProcessStateInfo(migrationId);
            Assert.Equal((MigrationProcessState.Stopped, StopReason.UserStopMigration, "Batch"), (info.State, info.StopReason, info.ConfigurationName));
            Assert.DoesNotContain(migrationId, (await client.GetRunningOverallMigrations()).Keys);
        }

        [PostgresFact]
        public async Task The_safe_service_caller_reads_a_migration_state_from_the_primary()
        {
            var (_, _, configurationId) = service.AddBatch("jan@example.com");
            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            await client.Start(new StartMigrationRequest { MigrationId = configurationId.ToString() });
            var caller = new MelveVia.Migrate.Migration.MigrationProcess.Service.SafeServiceCaller(30000);

            var state = caller.GetMigrationState(client, configurationId.ToString());
            var info = caller.GetMigrationStateInfo(client, configurationId.ToString());

            Assert.Equal((ServiceCallState.Success, MigrationProcessState.PreparingData), (state.State, state.Value));
            Assert.Equal("Batch", info.Value.ConfigurationName);
            Assert.True(caller.CheckIsMigrationServiceAvailable(client));
            await client.Stop(configurationId.ToString());
        }

        [PostgresFact]
        public async Task An_unknown_migration_id_is_refused()
        {
            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            var unknown = Guid.NewGuid().ToString();

            var error = await Assert.ThrowsAnyAsync<Exception>(() => client.Start(new StartMigrationRequest { MigrationId = unknown }));
            Assert.Contains($"Migration {unknown} was not found.", error.ToString() + service.Output);
            Assert.Equal(MigrationProcessState.None, await client.GetMigrationProcessState(unknown));
        }

        [PostgresFact]
        public async Task A_migration_scheduled_for_a_time_starts_then_and_its_one_off_schedule_is_removed()
        {
            var (customerId, _, configurationId) = service.AddBatch("carl@example.com");
            var schedule = new ScheduleByDateTimeModel { ConfigurationId = configurationId, UserContext = new UserContext { CustomerId = customerId }, ScheduleOn = DateTime.UtcNow.AddSeconds(2), RepeatType = ScheduleRepeatType.Once };
            using (var connection = service.Database.ConnectionFactory.CreateConnection())
            {
                connection.Execute("INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES (@configurationId, 0, @data)", new { configurationId, data = schedule.ToString() });
            }

            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            await client.ScheduleMigration(configurationId.ToString());
            Assert.Equal(MigrationProcessState.None, await client.GetMigrationProcessState(configurationId.ToString()));

            service.WaitFor(() => client.GetMigrationProcessState(configurationId.ToString()).Result == MigrationProcessState.PreparingData, "the scheduled start");
            using var check = service.Database.ConnectionFactory.CreateConnection();
            Assert.Equal(0, check.ExecuteScalar<int>("SELECT COUNT(*) FROM MigrationSchedulings WHERE ConfigurationId = @configurationId", new { configurationId }));
            await client.Stop(configurationId.ToString());
        }

        [PostgresFact]
        public async Task The_secondary_stops_items_it_does_not_run_and_starts_one_in_a_worker_from_the_settings_folder()
        {
            var (_, _, configurationId) = service.AddBatch("dora@example.com");
            var folder = Directory.CreateTempSubdirectory("secondary-item").FullName;
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "figures");
            var configuration = new Configuration
            {
                ApplicationName = configurationId.ToString(), ConfigurationName = "Batch", MigrationPlatform = MigrationPlatformExport.FileSystem,
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage, SqlConnectionString = service.Database.ConnectionString, DatabaseProvider = DatabaseProvider.Postgre
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "dora@example.com", ImportName = "dora@example.com", DocumentsPath = folder, ProcessDocuments = true });
            service.SaveConfiguration(configurationId, configuration);
            // The batch's own database, where its items' statistics are kept, as the primary creates it with the batch.
            using (var connection = service.Database.ConnectionFactory.CreateConnection())
            {
                connection.Execute($"CREATE DATABASE \"{configurationId}\"");
            }

            var secondary = service.Clients.BuildSecondaryMigrationServiceClient(Environment.MachineName);
            var item = new ItemToMigrate { MigrationProcessId = configurationId.ToString(), Id = "dora@example.com" };

            await secondary.StopMigrateItem(item);
            await secondary.KillMigrationItemProcess(item.MigrationProcessId, item.Id);
            Assert.Equal(0, await secondary.GetTotalActiveMigrationWorkers());

            // The start loads the batch's configuration, builds 005's process controller over it
            // and starts a worker from the folder MELVEVIA_MIGRATION_WORKER_PATH names (the
            // fixture sets it); the worker's licence check refuses the item, and the worker records
            // that in the batch's statistics.
            Assert.Equal(MelveVia.Grpc.Proto.Enums.Status.Ok, (await secondary.StartItemMigration(item)).Status);
            service.WaitFor(() => service.Output.Contains("There is no license key"), "the worker to reach its licence check");
            service.WaitFor(() => secondary.GetTotalActiveMigrationWorkers().GetAwaiter().GetResult() == 0, "the worker to end");
            var state = new UserStatistics("dora@example.com", configuration, true);
            Assert.Equal(MigrationState.Failed, state.State);
            Assert.Contains("licence", state.Status);
        }

        [PostgresFact]
        public void The_maintenance_tools_delete_a_batch_an_archived_project_and_a_report()
        {
            var tools = service.Clients.BuildToolsClientService();
            var (customerId, projectId, configurationId) = service.AddBatch("emil@example.com");
            var (_, archivedProjectId, _) = service.AddBatch("fred@example.com");
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            connection.Execute("UPDATE Projects SET IsArchived = true WHERE Id = @archivedProjectId", new { archivedProjectId });
            var archiveId = connection.ExecuteScalar<int>("INSERT INTO Archives (ConfigurationId, StartDate) VALUES (@configurationId, now()) RETURNING Id", new { configurationId });

            tools.DeleteMigrationReport(new DeleteMigrationReportRequest { ArchiveId = archiveId, CustomerId = customerId });
            tools.DeleteConfigBatch(new DeleteConfigBatchEvent { ConfigurationId = configurationId, CustomerId = customerId });
            tools.DeleteArchivedProject(new DeleteArchivedProjectEvent { ProjectId = archivedProjectId });

            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Archives WHERE Id = @archiveId", new { archiveId }));
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Configurations WHERE Id = @configurationId", new { configurationId }));
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Projects WHERE Id = @archivedProjectId", new { archivedProjectId }));
            // The batch's project is not archived: it is not deleted.
            Assert.ThrowsAny<Exception>(() => tools.DeleteArchivedProject(new DeleteArchivedProjectEvent { ProjectId = projectId }));
            Assert.Equal(1, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Projects WHERE Id = @projectId", new { projectId }));
        }

        [PostgresFact]
        public async Task A_connection_test_finds_another_connection_of_the_customer_on_the_same_domain()
        {
            var (customerId, _, _) = service.AddBatch();
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            var ids = connection.Query<int>(@"INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType)
VALUES (@customerId, 'Mail', 'example.com', 3, 0), (@customerId, 'Archive', 'EXAMPLE.com', 3, 0) RETURNING Id", new { customerId }).ToList();
            var tests = service.Clients.BuildTestConnectionClientService();

            var started = await tests.StartTest(new TestConnectionRequest { CustomerId = customerId, PlatformConnectionId = ids[0], TestType = TestConnnectionType.Source });
            ConnectionTestResultModel progress = null!;
            service.WaitFor(() => (progress = tests.GetProgress(new TestConnectionProgressRequest { TaskId = started.TaskId }).Result).Completed, "the connection test");

            Assert.Equal(new[] { ("Connection", TestConnectionStatus.Success), ("Collision", TestConnectionStatus.Warning) }, progress.Results.Select(r => (r.Name, r.Status)));
            Assert.Contains("Archive", progress.Results[1].Message);
            Assert.True((await tests.GetProgress(new TestConnectionProgressRequest { TaskId = Guid.NewGuid().ToString() })).TestNotFound);
        }

        [PostgresFact]
        public async Task Results_are_read_page_by_page_and_the_service_logs_download_as_a_zip()
        {
            var folder = Path.Combine(Path.GetTempPath(), "service_results_" + Guid.NewGuid().ToString("N"));
            var (file, table) = ResultsService.GetLocation(new FolderContext(StorageLocation.OtherFolder, folder), true, "batch", "gina@example.com", MigrationResultType.Success);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            using (var sqlite = new SQLiteConnection($"Data Source={file}"))
            {
                sqlite.Execute($"CREATE TABLE \"{table}\" (\"Id\" text PRIMARY KEY, \"Operation\" int, \"DetailedType\" text, \"Code\" int, \"Reason\" text, \"Details\" text, \"UserId\" text)");
                foreach (var id in new[] { "a", "b", "c" })
                {
                    sqlite.Execute($"INSERT INTO \"{table}\" VALUES (@id, 0, 'Mail', 200, 'ok', '', 'gina@example.com')", new { id });
                }
            }

            SQLiteConnection.ClearAllPools();
            var results = service.Clients.BuildResultsLogsServiceClient(Environment.MachineName);
            var page = await results.GetExportResults(new GetResultsParameters
            {
                ApplicationName = "batch",
                CustomerFolderPath = folder,
                UserId = "gina@example.com",
                MigrationItemStatus = MigrationResultType.Success,
                Paging = new Paging { PageNumber = 1, PageSize = 2, SortColumns = [new SortColumn { ColumnName = "Id", SortDirection = SortDirection.Desc }] }
            });
            Directory.Delete(folder, true);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(new[] { "c", "b" }, page.Items.Select(i => i.Id));

            using var zip = new MemoryStream();
            await results.DownloadAsync(new GetLogsParameters { Stream = zip, LogType = LogType.Service, ApplicationName = string.Empty });
            zip.Position = 0;
            using var archive = new ZipArchive(zip);
            Assert.Contains(archive.Entries, e => e.FullName.EndsWith("Trace/service.log"));
        }

        [PostgresFact]
        public async Task An_environment_scan_runs_the_scan_process_once_an_item_with_its_job_in_PBSArguments()
        {
            var (customerId, _, configurationId) = service.AddBatch("hans@example.com", "ida@example.com");
            var script = Path.Combine(MigrationServiceProcess.OutputFolder, EnvironmentScanService.ScanProcessName);
            var received = Path.Combine(MigrationServiceProcess.OutputFolder, "scan-arguments.txt");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$PBSArguments\" >> \"$(dirname \"$0\")/scan-arguments.txt\"\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            try
            {
                var client = service.Clients.BuildPrimaryMigrationServiceClient();
                await client.StartEnvironmentScan(new EnvironmentScanRequest { ConfigurationId = configurationId, CustomerId = customerId, Options = new BaseScanEnvironmentOptions { MaxThreads = 2 } });
                service.WaitFor(() => client.GetEnvironmentScanState().Result.Status == EnvironmentScannerStatus.Complete, "the scan");

                var jobs = File.ReadAllLines(received).Select(JsonConvert.DeserializeObject<ScannerProcessArguments>).ToList();
                Assert.Equal(new[] { "hans@example.com", "ida@example.com" }, jobs.Select(j => j!.Options.ItemToScan.ExportUserName).OrderBy(n => n));
                Assert.All(jobs, j => Assert.Equal((configurationId, customerId, 2), (j!.Options.ConfigurationId, j.Options.CustomerId, j.Options.MaxThreads)));
                Assert.Equal("<MelveVia version=\"1\"/>", File.ReadAllText(jobs[0]!.ConfigurationPath));
            }
            finally
            {
                File.Delete(script);
                File.Delete(received);
            }
        }
    }
}
