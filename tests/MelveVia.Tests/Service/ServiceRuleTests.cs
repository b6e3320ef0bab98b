/*
 * Tests the rules the migration service applies, in process and without the service running. They
 * cover how the balancer picks a secondary, how a run's state follows its items, when schedules
 * fall due, which services count as alive, how settings resolve, the connection test's checks, and
 * what scans and result and log reads take. Most tests call static rule methods and pass the
 * current time in, so the results do not depend on the clock. The results tests write a temporary
 * SQLite file where ResultsService.GetLocation points, and the settings and pending-operations
 * tests pass small in-memory fakes.
 */
using System.Data.SQLite;
using System.IO.Compression;
using Dapper;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.Domain.Models.Scheduling;
using ObbeNo.Domain.PrimaryServiceRegistry;
using ObbeNo.Domain.Settings;
using ObbeNo.MasterService;
using ObbeNo.MasterService.EnvironmentScan;
using ObbeNo.MasterService.ScheduleMigration;
using ObbeNo.MasterService.ServiceSettings;
using ObbeNo.MigrationInterface;
using ObbeNo.ResultsProvider;
using ObbeNo.TestConnectionService;
using Xunit;

namespace MelveVia.Tests.Service
{
    // Which secondary gets the next item.
    public class MigrationBalancerTests
    {
        /// <summary>
        /// A secondary has room while its running count is below max; max defaults to 5 and status
        /// to Ok.
        /// </summary>
        private static ActiveSecondaryServiceData Server(string name, int running, int max = 5, SecondaryServiceStatus status = SecondaryServiceStatus.Ok) =>
            new() { MachineName = name, RunningMigrationsCount = running, MaxUsers = max, Status = status };

        [Fact]
        public void The_least_busy_online_secondary_with_room_gets_the_item()
        {
            // full is at its max of 5, and offline and old are ruled out by their status. That
            // leaves busy at 3 and quiet at 1, and with busy-first off the lower count wins.
            var servers = new[] { Server("full", 5), Server("busy", 3), Server("offline", 0, status: SecondaryServiceStatus.Offline), Server("old", 0, status: SecondaryServiceStatus.VersionDoesNotMatch), Server("quiet", 1) };

            Assert.Equal("quiet", new MigrationBalancer().SelectSecondaryService(servers, false)?.MachineName);
        }

        [Fact]
        public void Allocating_busy_first_fills_the_busiest_secondary_that_still_has_room()
        {
            var servers = new[] { Server("full", 5), Server("busy", 3), Server("quiet", 1) };

            // With busy-first on, busy at 3 beats quiet at 1, and full at 5 of 5 is still skipped.
            Assert.Equal("busy", new MigrationBalancer().SelectSecondaryService(servers, true)?.MachineName);
        }

        [Fact]
        public void On_a_tie_the_secondary_given_an_item_longest_ago_gets_the_next_and_none_has_room_at_all()
        {
            var recent = Server("recent", 1);
            recent.LastMigrationStartTimeUtc = DateTime.UtcNow;
            var earlier = Server("earlier", 1);
            earlier.LastMigrationStartTimeUtc = DateTime.UtcNow.AddMinutes(-5);

            // Both have a count of 1, so the older LastMigrationStartTimeUtc decides.
            Assert.Equal("earlier", new MigrationBalancer().SelectSecondaryService([recent, earlier], false)?.MachineName);
            // A secondary at 2 of 2 and one at 0 of 0 both have no room, so no secondary is
            // returned.
            Assert.Null(new MigrationBalancer().SelectSecondaryService([Server("full", 2, 2), Server("none", 0, 0)], false));
        }
    }

    // How a run's state follows its items.
    public class MigrationRunTests
    {
        /// <summary>
        /// A run named "batch" with all the given items waiting.
        /// </summary>
        private static MigrationRun Run(params string[] items) => new("batch", new MigrationStateInfo(), items);

        [Fact]
        public void A_run_prepares_runs_once_an_item_is_handed_out_and_completes_when_every_item_has_a_result()
        {
            var run = Run("a", "b");
            // A run with items stays in PreparingData until the first item is handed out.
            Assert.Equal(MigrationProcessState.PreparingData, run.State);

            Assert.True(run.TryTakeWaitingItem(out var first));
            // ItemAssigned records which secondary took the item and turns the run Running.
            run.ItemAssigned(first, "s1");
            Assert.Equal(MigrationProcessState.Running, run.State);
            Assert.True(run.TryTakeWaitingItem(out var second));
            run.ItemAssigned(second, "s2");
            // Both items are taken, so none is left waiting.
            Assert.False(run.TryTakeWaitingItem(out _));

            // The return value tells whether the run is now done. A None status is no result yet,
            // and a Failed result counts as finished but leaves b outstanding.
            Assert.False(run.ItemStateChanged(first, "s1", ResultStatus.None));
            Assert.False(run.ItemStateChanged(first, "s1", ResultStatus.Failed));
            // One of two items has a result, 1 / 2 = 50 percent, and a failed result counts.
            Assert.Equal(50, run.CompletedPercent);
            // The last item's result completes the run and returns true.
            Assert.True(run.ItemStateChanged(second, "s2", ResultStatus.Success));
            Assert.Equal(MigrationProcessState.Completed, run.State);
            // A run with no items is Completed from the start.
            Assert.Equal(MigrationProcessState.Completed, Run().State);
        }

        [Fact]
        public void A_stop_drops_the_waiting_items_and_ends_when_the_secondaries_have_stopped_theirs()
        {
            var run = Run("a", "b", "c");
            run.TryTakeWaitingItem(out var first);
            run.ItemAssigned(first, "s1");

            // An item is still on s1, so the stop cannot finish: RequestStop returns false and the
            // run is Stopping.
            Assert.False(run.RequestStop(StopReason.UserStopMigration));
            Assert.Equal(MigrationProcessState.Stopping, run.State);
            // Stopping drops the waiting b and c, so none can be taken.
            Assert.False(run.TryTakeWaitingItem(out _));
            // Only the secondary holding an item has to be asked to stop.
            Assert.Equal(new[] { "s1" }, run.GetRunningServiceIds());

            // The service id matches regardless of letter case. When the last running item stops,
            // the run ends as Stopped and keeps the requested reason.
            Assert.True(run.ServiceStopped("S1", ResultStatus.Stopped));
            Assert.Equal((MigrationProcessState.Stopped, StopReason.UserStopMigration), (run.State, run.GetInfo().StopReason));
        }

        [Fact]
        public void A_run_without_running_items_stops_at_once_and_an_item_put_back_in_line_runs_it_again()
        {
            var run = Run("a");
            // With nothing running, RequestStop returns true and the run is Stopped at once.
            Assert.True(run.RequestStop(StopReason.UserStopMigration));
            Assert.Equal(MigrationProcessState.Stopped, run.State);

            // Requeue puts a known item back in line and makes the stopped run active again.
            run.Requeue("a");
            Assert.True(run.IsActive);
            Assert.True(run.TryTakeWaitingItem(out var item));
            Assert.Equal("a", item);
            // An item the run was not created with is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => run.Requeue("x"));
        }

        [Fact]
        public void Only_a_finished_run_is_replaced_by_a_new_one()
        {
            var state = new OverallMigrationsState();
            var first = Run("a");
            Assert.True(state.TryAdd(first));
            // A second run for the same batch is refused while the first is active.
            Assert.False(state.TryAdd(Run("a")));

            first.RequestStop(StopReason.UserStopMigration);
            var second = Run("a");
            // Once the first run has stopped, the new run is accepted and takes its place.
            Assert.True(state.TryAdd(second));
            // Get finds the run by its name regardless of letter case.
            Assert.Same(second, state.Get("BATCH"));
        }
    }

    // When schedules fall due.
    public class ScheduleTimingTests
    {
        /// <summary>
        /// A fixed current time, passed to the rule, makes every expected time exact.
        /// </summary>
        private static readonly DateTime Now = new(2026, 5, 10, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A future one-off runs at its time, and one missed by 30 minutes runs now. A daily one
        /// missed by 30 minutes runs 24*60-30 minutes from now. A daily one three days old falls
        /// exactly on now, and a weekly one a day late comes back in 6 days.
        /// </summary>
        [Theory]
        [InlineData(ScheduleRepeatType.Once, 30, 30)]
        [InlineData(ScheduleRepeatType.Once, -30, 0)]
        [InlineData(ScheduleRepeatType.Daily, -30, 24 * 60 - 30)]
        [InlineData(ScheduleRepeatType.Daily, -3 * 24 * 60, 0)]
        [InlineData(ScheduleRepeatType.Weekly, -24 * 60, 6 * 24 * 60)]
        public void A_time_schedule_runs_at_its_time_a_missed_one_off_at_once_and_a_missed_repetition_at_its_next_time(ScheduleRepeatType repeat, int scheduledMinutesFromNow, int expectedMinutesFromNow)
        {
            var model = new ScheduleByDateTimeModel { ScheduleOn = Now.AddMinutes(scheduledMinutesFromNow), RepeatType = repeat };

            Assert.Equal(Now.AddMinutes(expectedMinutesFromNow), ScheduleMigrationManager.GetNextRun(model, Now));
        }

        [Fact]
        public void A_schedule_that_waits_on_another_batch_runs_when_that_batch_completes_or_reaches_its_percentage()
        {
            var other = Guid.NewGuid();
            // Each entry carries its model as text in Data, the way scheduling rows store it.
            var onComplete = new MigrationSchedulingEntry { ScheduleType = ScheduleType.WhenSpecificMigrationCompleted, Data = new ScheduleByConfigurationCompleteModel { CompletedConfigurationId = other }.ToString() };
            var onPercent = new MigrationSchedulingEntry { ScheduleType = ScheduleType.WhenSpecificMigrationPercentCompleted, Data = new ScheduleByConfigurationCompletePercentModel { CompletedConfigurationId = other, Percent = 50 }.ToString() };

            // A completion schedule waits for the completed flag, not the percentage, so 90
            // without completion is not due.
            Assert.False(ScheduleMigrationManager.IsDependentScheduleDue(onComplete, other, false, 90));
            Assert.True(ScheduleMigrationManager.IsDependentScheduleDue(onComplete, other, true, 100));
            // Completion of any other batch never makes it due.
            Assert.False(ScheduleMigrationManager.IsDependentScheduleDue(onComplete, Guid.NewGuid(), true, 100));
            // A percentage schedule is due from its percentage up, so 49 is not due and 50 is.
            Assert.False(ScheduleMigrationManager.IsDependentScheduleDue(onPercent, other, false, 49));
            Assert.True(ScheduleMigrationManager.IsDependentScheduleDue(onPercent, other, false, 50));
        }
    }

    // Which services count as alive.
    public class ServiceLivenessTests
    {
        [Fact]
        public void A_secondary_is_offline_once_its_heartbeat_is_older_than_the_timeout_or_it_stopped_and_of_another_version_it_takes_no_items()
        {
            var now = DateTime.UtcNow;

            // A heartbeat 30 seconds old is Ok and one 61 seconds old is Offline, so the timeout
            // lies between them. A stopped flag makes the secondary Offline whatever its
            // heartbeat, and differing versions give VersionDoesNotMatch.
            Assert.Equal(SecondaryServiceStatus.Ok, MigrationSlavesManager.GetStatus(now.AddSeconds(-30), false, "1.2", "1.2", now));
            Assert.Equal(SecondaryServiceStatus.Offline, MigrationSlavesManager.GetStatus(now.AddSeconds(-61), false, "1.2", "1.2", now));
            Assert.Equal(SecondaryServiceStatus.Offline, MigrationSlavesManager.GetStatus(now, true, "1.2", "1.2", now));
            Assert.Equal(SecondaryServiceStatus.VersionDoesNotMatch, MigrationSlavesManager.GetStatus(now, false, "1.1", "1.2", now));
        }

        [Fact]
        public void Another_machine_holds_the_primary_role_while_its_mark_is_younger_than_three_minutes()
        {
            var now = DateTime.UtcNow;

            // A mark 2 minutes old counts as alive and one 4 minutes old does not.
            Assert.True(PrimaryServiceGuard.IsOtherPrimaryAlive(new MasterRegistryEntry { MasterEndpoint = "other", Timestamp = now.AddMinutes(-2) }, now));
            Assert.False(PrimaryServiceGuard.IsOtherPrimaryAlive(new MasterRegistryEntry { MasterEndpoint = "other", Timestamp = now.AddMinutes(-4) }, now));
            // An entry naming this machine, even in upper case, is not another primary, and a
            // missing entry means none.
            Assert.False(PrimaryServiceGuard.IsOtherPrimaryAlive(new MasterRegistryEntry { MasterEndpoint = Environment.MachineName.ToUpperInvariant(), Timestamp = now }, now));
            Assert.False(PrimaryServiceGuard.IsOtherPrimaryAlive(null, now));
        }

        [Fact]
        public void The_pending_operations_loop_runs_the_secondary_pass_until_cancelled_and_survives_a_failed_pass()
        {
            var secondary = new CountingSecondary();
            // The connection factory throws on any use, so the loop's passes can only go through
            // the one secondary given.
            var repository = new MigrationServicesRepositoryPostgre(new UnusedConnectionFactory(), [secondary]);
            using var cancellation = new CancellationTokenSource();
            var session = Guid.NewGuid();

            // The loop runs on another thread. Every pass throws, and the loop must carry on until
            // it is cancelled.
            var loop = Task.Run(() => repository.ExecutePendingOperationsForMigrations(true, 7, cancellation.Token, session));
            // The test waits up to 5 seconds for at least one pass before cancelling.
            SpinWait.SpinUntil(() => secondary.Passes > 0, 5000);
            cancellation.Cancel();

            // The loop must end within 5 seconds of the cancellation and must pass its arguments
            // through unchanged.
            Assert.True(loop.Wait(5000));
            Assert.Equal((true, 7u, session), secondary.LastPass);
        }

        /// <summary>
        /// Records each pass's arguments and counts passes with Interlocked, since the loop calls
        /// it from another thread. Every pass throws, so each one fails.
        /// </summary>
        private sealed class CountingSecondary : ISecondaryService
        {
            public int Passes;

            public (bool, uint, Guid) LastPass;

            public void ExecutePendingOperations(bool usePrimaryService, uint maxMigrationProcesses, Guid migrationLogicalServiceId)
            {
                LastPass = (usePrimaryService, maxMigrationProcesses, migrationLogicalServiceId);
                Interlocked.Increment(ref Passes);
                throw new InvalidOperationException("The primary cannot be reached.");
            }
        }

        /// <summary>
        /// Lets the repository be built; any request for a connection throws.
        /// </summary>
        private sealed class UnusedConnectionFactory : ObbeNo.DataAccess.IConnectionFactory
        {
            public string ConnectionString => string.Empty;

            public DatabaseProvider DatabaseProvider => DatabaseProvider.Postgre;

            public System.Data.IDbConnection CreateConnection() => throw new NotSupportedException();

            public System.Data.IDbConnection CreateConnection(string databaseName) => throw new NotSupportedException();
        }
    }

    // Which settings a service runs with.
    public class ServiceSettingsTests
    {
        [Fact]
        public void A_secondary_takes_its_own_settings_else_the_secondaries_defaults_else_the_primarys_and_defaults_are_stored_only_once()
        {
            // MemorySettings keeps the three stored levels in fields that the test sets directly.
            var manager = new MemorySettings();
            var resolver = new ServiceSettingsResolver(manager, new ServiceSettingsDefaultsCache(global::Microsoft.Extensions.Options.Options.Create(new ObbeNo.MigrationInterface.Grpc.ServiceConfig { MaxUsersPerNode = 7, RunSecondaryService = true })));

            // No primary settings are stored yet, so the check stores the ServiceConfig defaults
            // of 7 and true.
            resolver.CheckServiceSettings();
            Assert.Equal((7u, true), (manager.Primary!.MaxMigrationProcessesPerService, manager.Primary.RunSecondaryService));
            manager.Primary.MaxMigrationProcessesPerService = 9;
            // A second check keeps the changed 9, because defaults are written only when none are
            // stored.
            resolver.CheckServiceSettings();
            // host-a has neither its own settings nor secondary defaults, so the primary's 9
            // applies.
            Assert.Equal(9u, resolver.GetSecondaryServiceSettings("host-a").MaxMigrationProcessesPerService);

            manager.SecondaryDefault = new SecondaryServiceSettings { MaxMigrationProcessesPerService = 3 };
            // Stored secondary defaults take precedence over the primary's settings.
            Assert.Equal(3u, resolver.GetSecondaryServiceSettings("host-a").MaxMigrationProcessesPerService);
            manager.Own["host-a"] = new SecondaryServiceSettings { MaxMigrationProcessesPerService = 1 };
            // A machine's own settings take precedence over both.
            Assert.Equal(1u, resolver.GetSecondaryServiceSettings("host-a").MaxMigrationProcessesPerService);
        }

        /// <summary>
        /// An in-memory settings store. Each getter wraps the stored object, or returns null when
        /// none is set for that level or machine.
        /// </summary>
        private sealed class MemorySettings : IServiceSettingsManager
        {
            public PrimaryServiceSettings? Primary;

            public SecondaryServiceSettings? SecondaryDefault;

            public readonly Dictionary<string, SecondaryServiceSettings> Own = new();

            public ServiceSettings<PrimaryServiceSettings>? GetPrimarySettings() => Primary == null ? null : new(Primary);

            public ServiceSettings<SecondaryServiceSettings>? GetSecondaryDefaultSettings() => SecondaryDefault == null ? null : new(SecondaryDefault);

            public ServiceSettings<SecondaryServiceSettings>? GetSecondarySettings(string machineName) => Own.TryGetValue(machineName, out var s) ? new(s) : null;

            public void InsertOrUpdatePrimarySettings(PrimaryServiceSettings settings) => Primary = settings;

            public void InsertOrUpdateSecondaryDefaultSettings(SecondaryServiceSettings settings) => SecondaryDefault = settings;

            public void InsertOrUpdateSecondarySettings(string machineName, SecondaryServiceSettings settings) => Own[machineName] = settings;

            public void ResetSecondaryIndividualSettings() => Own.Clear();
        }
    }

    // The connection test's checks.
    public class ConnectionTestRuleTests
    {
        /// <summary>
        /// Each connection is named "c" plus its id, so a message can be matched to the connection
        /// it names.
        /// </summary>
        private static PlatformConnectionEntry Connection(int id, Guid customer, string domain, int platform = 3) =>
            new() { Id = id, CustomerId = customer, Name = "c" + id, Domain = domain, Platform = platform };

        [Fact]
        public void Another_customers_connection_fails_and_only_the_same_platform_and_domain_collide()
        {
            var customer = Guid.NewGuid();
            var tested = Connection(1, customer, "example.com");
            // The list holds the tested connection itself, a domain spelled in other case, another
            // platform on the same domain, and another domain.
            var others = new[] { tested, Connection(2, customer, "EXAMPLE.COM"), Connection(3, customer, "example.com", platform: 4), Connection(4, customer, "other.com") };

            // A customer that does not own the connection gets a single Failed result, and no
            // further checks follow.
            Assert.Equal(TestConnectionStatus.Failed, Assert.Single(TestConnectionService.Check(tested, Guid.NewGuid(), others)).Status);
            // For the owner, the second result is the collision check.
            var results = TestConnectionService.Check(tested, customer, others);
            // c2 matches on platform and on domain despite the letter case, which gives a Warning
            // that reports the tested domain.
            Assert.Equal((TestConnectionStatus.Warning, "example.com"), (results[1].Status, results[1].ExtraInformation.Domain));
            // The message ends with the colliding connection's name.
            Assert.EndsWith(": c2", results[1].Message);
        }
    }

    // What a scan and the result and log downloads read.
    public class ScanAndResultRuleTests
    {
        [Fact]
        public void A_scan_takes_the_items_marked_to_migrate_and_scans_only_the_content_its_source_option_names()
        {
            // One item is marked with mail and drive, one is not marked, and one is marked but has
            // an empty export name.
            var items = new[]
            {
                new MigrationItem { ExportName = "anna", Migrate = true, Mail = true, Drive = true },
                new MigrationItem { ExportName = "bert", Migrate = false, Mail = true },
                new MigrationItem { ExportName = string.Empty, Migrate = true }
            };

            // The File source option scans the first item's files and not its mail. The unmarked
            // item and the one with no export name are left out.
            var scan = Assert.Single(EnvironmentScanService.GetItemsToScan(new BaseScanEnvironmentOptions { ScanSourceOption = ScanSourceOption.File }, items));
            Assert.Equal(("anna", false, true), (scan.ExportUserName, scan.ScanEmails, scan.ScanFiles));
            var named = new BaseScanEnvironmentOptions { ItemsToScan = [new ItemToScan { ExportUserName = "named" }] };
            // Items named in the options replace the batch's items.
            Assert.Equal("named", Assert.Single(EnvironmentScanService.GetItemsToScan(named, items)).ExportUserName);
        }

        [Fact]
        public void Warnings_and_failures_are_told_apart_by_the_result_code_and_a_search_narrows_the_page()
        {
            var folder = Path.Combine(Path.GetTempPath(), "results_rules_" + Guid.NewGuid().ToString("N"));
            var (file, table) = ResultsService.GetLocation(new FolderContext(StorageLocation.OtherFolder, folder), false, "batch", "user", MigrationResultType.Failure);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            using (var sqlite = new SQLiteConnection($"Data Source={file}"))
            {
                sqlite.Execute($"CREATE TABLE \"{table}\" (\"Id\" text, \"Operation\" int, \"DetailedType\" text, \"Code\" int, \"Reason\" text, \"Details\" text, \"UserId\" text)");
                // The row coded 501 comes back as the warning and those coded 500 and 400 as
                // failures, all from one table.
                sqlite.Execute($"INSERT INTO \"{table}\" VALUES ('w1', 1, 'Mail', 501, 'large', '', 'user'), ('f1', 1, 'Mail', 500, 'corrupt', '', 'user'), ('f2', 1, 'Calendar', 400, 'exists', '', 'user')");
            }

            SQLiteConnection.ClearAllPools();
            var service = new ResultsService();
            try
            {
                Assert.Equal(new[] { "w1" }, service.GetImportResults("batch", "user", null, null, folder, migrationItemStatus: MigrationResultType.Warning).Items.Select(i => i.Id));
                Assert.Equal(new[] { "f1", "f2" }, service.GetImportResults("batch", "user", null, null, folder, migrationItemStatus: MigrationResultType.Failure).Items.Select(i => i.Id));
                // Searching for Calendar leaves f2, the only row whose DetailedType matches.
                Assert.Equal(new[] { "f2" }, service.GetImportResults("batch", "user", "Calendar", null, folder, migrationItemStatus: MigrationResultType.Failure).Items.Select(i => i.Id));
                // An item with no results file gives an empty page with TotalCount 0.
                Assert.Equal(0, service.GetImportResults("batch", "nobody", null, null, folder).TotalCount);
            }
            finally
            {
                // Pools are cleared again so that the file can be deleted.
                SQLiteConnection.ClearAllPools();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task A_users_log_download_holds_only_that_users_files()
        {
            // A Logs folder inside a unique temporary folder; the parent is removed at the end.
            var folder = Path.Combine(Path.GetTempPath(), "logs_rules_" + Guid.NewGuid().ToString("N"), "Logs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "anna@example.com.log"), "anna");
            File.WriteAllText(Path.Combine(folder, "bert@example.com.log"), "bert");
            try
            {
                // A folder that does not exist is passed too, and the download still succeeds. The
                // item's file pattern keeps only its own log.
                using var stream = await new LogProvider([folder, folder + "-missing"], LogProvider.GetUserFilePattern("anna@example.com", false, ParallelMigrationType.All)).Generate();
                using var archive = new ZipArchive(stream);

                Assert.Equal(new[] { "anna@example.com.log" }, archive.Entries.Select(e => Path.GetFileName(e.FullName)));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder)!, true);
            }
        }
    }
}
