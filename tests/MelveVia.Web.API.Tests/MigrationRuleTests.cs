/*
 * Exercises the migration checks through WebApiWithService's registered validators and its HTTP
 * endpoints, seeding the database with raw SQL through host.Execute. Batch inserts a configuration
 * whose serialized settings name a Google source domain and a destination domain. Connect then
 * adds a source and a destination connection for that batch's customer and links both on the
 * configuration, so it must run after Batch. Some checks are pure and need no host. The restart
 * and co-existence tests drop their extra database or rows before asserting, so a failed assertion
 * leaves neither behind.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.MigrationValidation;
using ObbeNo.Domain.MigrationValidation.Interfaces;
using ObbeNo.Domain.MigrationValidation.Validators;
using ObbeNo.Domain.RetryFailedItems;
using MelveVia.Migrate.Common.Configs;
using static ObbeNo.Domain.RetryFailedItems.RetryFailedItemsGuard;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The rules the schedule, start and statistics jobs rest on: the validation pipeline's rules
    // (as the program registers them), the schedule page's limits and the per-user statistics.
    public class MigrationRuleTests(WebApiWithService host) : IClassFixture<WebApiWithService>
    {
        /// <summary>
        /// Serializes a Configuration with Guid.Empty as the second argument, stores it through
        /// AddBatch and returns the new batch id. The destination defaults to Office365.
        /// </summary>
        private Guid Batch(MigrationPlatformImport destination = MigrationPlatformImport.Office365) =>
            host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                MigrationPlatformImport = destination,
                GoogleExportDomain = "source.example.com",
                ExchangeWsDomainName = "example.com"
            }, Guid.Empty));

        /// <summary>
        /// In one statement, c finds the batch's customer through its project. s and d insert a
        /// source (ConnectionType 0) and a destination (ConnectionType 1) for that customer, with
        /// domains matching the configuration's. The UPDATE then points the configuration at both.
        /// The batch id in the names keeps each call's names distinct.
        /// </summary>
        private void Connect(Guid batchId) => host.Execute($@"
WITH c AS (SELECT p.CustomerId FROM Configurations b JOIN Projects p ON p.Id = b.ProjectId WHERE b.Id = '{batchId}'),
s AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus) SELECT CustomerId, 's {batchId}', 'source.example.com', 1, 0, 0 FROM c RETURNING Id),
d AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus) SELECT CustomerId, 'd {batchId}', 'example.com', 7, 1, 0 FROM c RETURNING Id)
UPDATE Configurations SET SourceConnectionId = (SELECT Id FROM s), DestinationConnectionId = (SELECT Id FROM d) WHERE Id = '{batchId}'");

        /// <summary>
        /// Resolves a service from the host, so validators run with the program's own
        /// registrations.
        /// </summary>
        private T Validator<T>() => host.Services.GetRequiredService<T>();

        [Fact]
        public void The_volume_cap_stops_a_migration_at_its_cap_and_past_it_unless_going_over_is_allowed()
        {
            // With the flag false and status Off, 500 against a cap of 100 passes. With the flag
            // true, 99 under the cap passes, and 150 passes under OverLimitAllowed.
            Assert.True(MigrationVolumeCapValidator<MigrationValidationParameters>.Check(false, 100, 500, VolumeCapStatus.Off).IsSuccess);
            Assert.True(MigrationVolumeCapValidator<MigrationValidationParameters>.Check(true, 100, 99, VolumeCapStatus.NearLimit).IsSuccess);
            Assert.True(MigrationVolumeCapValidator<MigrationValidationParameters>.Check(true, 100, 150, VolumeCapStatus.OverLimitAllowed).IsSuccess);

            // At exactly the cap, 100 of 100, the check already fails, and the error data carries
            // the cap as CapScope.
            var reached = MigrationVolumeCapValidator<MigrationValidationParameters>.Check(true, 100, 100, VolumeCapStatus.OverLimit);
            // Going past the cap gives a different error code from reaching it.
            var exceeded = MigrationVolumeCapValidator<MigrationValidationParameters>.Check(true, 100, 150, VolumeCapStatus.OverLimit);

            Assert.Equal(MigrationValidationErrorCode.VolumeCapReached, reached.ErrorCode);
            Assert.Equal(100L, reached.Data.Get<long>("CapScope"));
            Assert.Equal(MigrationValidationErrorCode.VolumeCapReachedExceeded, exceeded.ErrorCode);
        }

        [PostgresFact]
        public async Task A_start_waits_for_its_schedule_then_for_the_licence_which_the_schedule_page_names_by_platform()
        {
            var batchId = Batch();
            Connect(batchId);
            // Both validators are built by the factories the host registers.
            var start = Validator<IMigrationValidatorFactory<IMigrationStartValidator>>().BuildValidator();
            var summary = Validator<IMigrationValidatorFactory<IMigrationScheduleExtractValidator>>().BuildValidator();

            // The first two calls run before any schedule row exists, and the third runs after one
            // is inserted. The start's error changes from LicenseCheckFailed to
            // ConfigurationIsInvalid between them.
            var unlicensed = await start.ValidateMigrationStart(new MigrationValidationParameters { ConfigurationId = batchId });
            var unlicensedSummary = await summary.ValidateMigrationScheduleExtract(new ScheduleMigrationValidationParameters { ConfigurationId = batchId });
            // The doubled braces in the interpolated string write an empty JSON object as the
            // schedule data.
            host.Execute($"INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES ('{batchId}', 0, '{{}}')");
            var scheduled = await start.ValidateMigrationStart(new MigrationValidationParameters { ConfigurationId = batchId });

            Assert.Equal(MigrationValidationErrorCode.LicenseCheckFailed, unlicensed.ErrorCode);
            Assert.Equal(MigrationValidationErrorCode.MigrationNotAllowed, unlicensedSummary.ErrorCode);
            Assert.Equal(MigrationValidationErrorCode.ConfigurationIsInvalid, scheduled.ErrorCode);
        }

        [PostgresFact]
        public async Task A_batch_needs_both_connections_and_a_destination_that_takes_its_resources()
        {
            var validator = Validator<IMigrationPlatformSettingsValidator<ScheduleMigrationValidationParameters>>();
            // vault uses GoogleVault as its destination; office keeps the default Office365.
            var vault = Batch(MigrationPlatformImport.GoogleVault);
            var office = Batch();
            // Checked before Connect, so the missing source connection is the error.
            var unconnected = await validator.Validate(new ScheduleMigrationValidationParameters { ConfigurationId = vault });
            foreach (var batchId in new[] { vault, office })
            {
                Connect(batchId);
                // Each batch gets one resource item marked for migration, so its destination must
                // take resources.
                host.Execute($"INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName, ImportType, Migrate) VALUES ('{batchId}', 'room', 'room', {(int)UserType.Resource}, true)");
            }

            var incompatible = await validator.Validate(new ScheduleMigrationValidationParameters { ConfigurationId = vault });

            Assert.Equal(MigrationValidationErrorCode.SourceConnectionIsInvalid, unconnected.ErrorCode);
            Assert.Equal(MigrationValidationErrorCode.IncompatibleConfiguration, incompatible.ErrorCode);
            // The error data names the item types the destination refuses.
            Assert.Equal(["Resource"], incompatible.Data.Get<List<string>>("TargetIncompatibilities"));
            Assert.True((await validator.Validate(new ScheduleMigrationValidationParameters { ConfigurationId = office })).IsSuccess);
        }

        [PostgresFact]
        public async Task Restarts_are_refused_for_more_than_500_failed_users_and_for_failed_items_without_the_feature()
        {
            var batchId = Batch();
            // The validators read user statistics from a database named after the batch id, which
            // is created here and filled with failed users.
            host.Execute($"CREATE DATABASE \"{batchId}\"");
            // Same server as the host, switched to the batch's database.
            using (var batchDatabase = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(host.ConnectionString) { Database = batchId.ToString() }.ConnectionString))
            {
                batchDatabase.Open();
                // 501 failed users, one more than the 500 the test name gives as the limit.
                new NpgsqlCommand($@"CREATE TABLE ""UserStatistics"" (""UserId"" text PRIMARY KEY, ""State"" integer);
INSERT INTO ""UserStatistics"" SELECT 'user' || n, {(int)MigrationState.Failed} FROM generate_series(1, 501) n", batchDatabase).ExecuteNonQuery();
            }

            var items = Validator<IMigrationItemsValidator<MigrationValidationParameters>>();
            var retry = Validator<IMigrationRetryFailedItemsValidator<MigrationValidationParameters>>();
            // The failed-user count blocks only a restart of failed users; a plain start of the
            // same batch passes.
            var tooMany = await items.Validate(new MigrationValidationParameters { ConfigurationId = batchId, MigrationMode = MigrationMode.RestartFailedUsers });
            var plainStart = await items.Validate(new MigrationValidationParameters { ConfigurationId = batchId, MigrationMode = MigrationMode.StartMigration });
            var failedItems = await retry.Validate(new MigrationValidationParameters { ConfigurationId = batchId, MigrationMode = MigrationMode.RestartFailedItems });
            // The guard is built while the batch database still exists, because the pools are
            // cleared and the database is dropped right after.
            var guard = await Validator<IRetryFailedItemsGuardFactory>().CreateAsync(batchId);
            // Clearing the pools closes idle connections that would keep the batch database in
            // use; WITH (FORCE) also ends any that are still open.
            NpgsqlConnection.ClearAllPools();
            host.Execute($"DROP DATABASE \"{batchId}\" WITH (FORCE)");

            Assert.Equal(MigrationValidationErrorCode.TooManyFailedUsersToRestart, tooMany.ErrorCode);
            Assert.Equal(501, tooMany.Data.Get<int>("FailedUsersCount"));
            Assert.True(plainStart.IsSuccess);
            Assert.Equal(MigrationValidationErrorCode.ConfigurationIsInvalid, failedItems.ErrorCode);
            // With the feature off in this host, the guard refuses the whole migration and also a
            // failed user.
            Assert.False(guard.CanRetryMigration(out var denial));
            Assert.Equal(MigrationRetryDenialReason.FeatureDisabled, denial);
            Assert.False(guard.CanRetryUser("user1", MigrationState.Failed, ParallelMigrationType.NotParallel));
        }

        [Fact]
        public void Failed_items_are_retried_from_a_platform_that_records_them_for_failed_users_and_only_when_some_failed()
        {
            // Only the first FeaturesConfiguration flag differs between on and the disabled
            // service below.
            var on = new RetryFailedItemsSupportService(new FeaturesConfiguration(true, false, false));
            Assert.Equal(MigrationRetryDenialReason.FeatureDisabled, new RetryFailedItemsSupportService(new FeaturesConfiguration(false, false, false))
                .GetSupportDenialReason(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration }));
            Assert.Equal(MigrationRetryDenialReason.PlatformNotSupported, on.GetSupportDenialReason(new Configuration { MigrationPlatform = MigrationPlatformExport.Imap }));
            // A null configuration is treated as an unsupported platform.
            Assert.Equal(MigrationRetryDenialReason.PlatformNotSupported, on.GetSupportDenialReason(null));
            Assert.Equal(MigrationRetryDenialReason.None, on.GetSupportDenialReason(new Configuration { MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration }));

            // A guard takes a denial reason and a failed-item count. With no denial, 0 failed
            // items still refuses as NoFailedItems.
            var noneFailed = new RetryFailedItemsGuard(MigrationRetryDenialReason.None, 0);
            var someFailed = new RetryFailedItemsGuard(MigrationRetryDenialReason.None, 2);
            var unsupported = new RetryFailedItemsGuard(MigrationRetryDenialReason.PlatformNotSupported, 2);
            Assert.False(noneFailed.CanRetryMigration(out var noneReason));
            Assert.Equal(MigrationRetryDenialReason.NoFailedItems, noneReason);
            Assert.True(someFailed.CanRetryMigration(out var someReason));
            Assert.Equal(MigrationRetryDenialReason.None, someReason);
            Assert.False(unsupported.CanRetryMigration(out var unsupportedReason));
            Assert.Equal(MigrationRetryDenialReason.PlatformNotSupported, unsupportedReason);
            // A failed user may be retried even in a parallel mode, but a successful user or an
            // unsupported platform may not.
            Assert.True(someFailed.CanRetryUser("user1", MigrationState.Failed, ParallelMigrationType.Contact));
            Assert.False(someFailed.CanRetryUser("user1", MigrationState.Success, ParallelMigrationType.NotParallel));
            Assert.False(unsupported.CanRetryUser("user1", MigrationState.Failed, ParallelMigrationType.NotParallel));
        }

        [PostgresFact]
        public async Task A_schedule_starts_within_31_days_a_chained_one_at_1_to_99_percent_and_goes_with_the_schedule_it_waits_on()
        {
            var client = await host.SignedIn();
            var first = Batch();
            var second = Batch();
            // Moves second into first's project and gives first a schedule of type 0. second gets
            // a type 1 schedule whose data names first as CompletedConfigurationId.
            host.Execute($@"UPDATE Configurations SET ProjectId = (SELECT ProjectId FROM Configurations WHERE Id = '{first}') WHERE Id = '{second}';
INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES ('{first}', 0, '{{}}');
INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES ('{second}', 1, '{{""CompletedConfigurationId"":""{first}""}}')");

            // 32 days ahead is past the 31-day window and is refused with 400.
            var tooLate = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = second, scheduleType = 0, scheduleOn = DateTime.UtcNow.AddDays(32), repeatType = 0 });
            // completedPercent 100 lies outside 1 to 99, and the request is expected as 409.
            var fullPercent = await client.PostAsJsonAsync("/api/ScheduleMigration/schedule-migration", new { configurationId = second, scheduleType = 2, completedConfigurationId = first, completedPercent = 100 });
            // Cancelling first also removes second's schedule, which waits on it, so the count
            // below is 0 for both.
            var cancelled = await client.PostAsJsonAsync("/api/ScheduleMigration/cancel-schedule-migration", new { configurationId = first });

            Assert.Equal(HttpStatusCode.BadRequest, tooLate.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, fullPercent.StatusCode);
            Assert.Equal(HttpStatusCode.OK, cancelled.StatusCode);
            Assert.Equal(0, host.Scalar<long>($"SELECT count(*) FROM MigrationSchedulings WHERE ConfigurationId IN ('{first}', '{second}')"));
        }

        [PostgresFact]
        public async Task A_users_detailed_statistics_sum_each_item_type_and_list_the_missing_types_at_zero()
        {
            var client = await host.SignedIn();
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{Batch()}'");
            // A domain unique to the project keeps other statistics rows out of the sums.
            var domain = $"detail-{projectId:N}.example.com";
            // Links a destination connection on that domain to the project. It then adds two Ok
            // rows for anna on different days, one Failed row for her, and a row for bert that
            // must not count.
            host.Execute($@"
WITH d AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus)
    SELECT CustomerId, 'd {projectId}', '{domain}', 7, 1, 0 FROM Projects WHERE Id = '{projectId}' RETURNING Id)
INSERT INTO ProjectConnections (ProjectId, DestinationConnectionId, CreatedBy) SELECT '{projectId}', Id, '{Guid.NewGuid()}' FROM d;
INSERT INTO DomainStatistics (Domain, UserId, ItemType, Count, Size, Duration, StatDate) VALUES
    ('{domain}', 'anna', {(int)MessageType.Ok}, 3, 300, 10, now()), ('{domain}', 'anna', {(int)MessageType.Ok}, 2, 700, 20, now() - interval '1 day'),
    ('{domain}', 'anna', {(int)MessageType.Failed}, 1, 5, 1, now()), ('{domain}', 'bert', {(int)MessageType.Ok}, 9, 900, 5, now())");

            var body = await client.GetFromJsonAsync<JsonElement>($"/api/DomainStatistics/user-detailed-domain-statistics?projectId={projectId}&userId=anna");

            var entries = body.GetProperty("itemTypeEntries").EnumerateArray().ToList();
            MessageType Type(JsonElement e) => Enum.Parse<MessageType>(e.GetProperty("itemType").GetString()!);
            // One entry per distinct MessageType value; Distinct collapses enum names that share a
            // number.
            Assert.Equal(Enum.GetValues<MessageType>().Distinct().Count(), entries.Count);
            var ok = entries.Single(e => Type(e) == MessageType.Ok);
            // The Ok rows sum across both days: 3+2 = 5 items and 300+700 = 1000 bytes.
            Assert.Equal(5, ok.GetProperty("count").GetInt64());
            Assert.Equal(1000, ok.GetProperty("sizeByte").GetInt64());
            // Types with no rows still appear, each with count 0.
            Assert.All(entries.Where(e => Type(e) is not (MessageType.Ok or MessageType.Failed)),
                e => Assert.Equal(0, e.GetProperty("count").GetInt64()));
        }

        [Fact]
        public void A_stored_scan_report_is_read_as_the_summary_of_its_source_platform()
        {
            // The platform chooses the report type: Dropbox reads into DropboxReportAnalysisData
            // with its team folder count. For Imap, TotalFileCount is read through the returned
            // type.
            var dropbox = ObbeNo.Domain.Utils.EnvironmentScanUtil.DeserializeFileScanReport(ObbeNo.Domain.Platforms.SourcePlatform.Dropbox, "{\"teamFoldersCount\":3,\"totalFileCount\":7}");
            var imap = ObbeNo.Domain.Utils.EnvironmentScanUtil.DeserializeFileScanReport(ObbeNo.Domain.Platforms.SourcePlatform.Imap, "{\"totalFileCount\":7}");

            Assert.Equal(3, Assert.IsType<MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox.DropboxReportAnalysisData>(dropbox).TeamFoldersCount);
            Assert.Equal(7, imap!.TotalFileCount);
            // A null report gives null rather than an empty summary.
            Assert.Null(ObbeNo.Domain.Utils.EnvironmentScanUtil.DeserializeFileScanReport(ObbeNo.Domain.Platforms.SourcePlatform.Dropbox, null));
        }

        [PostgresFact]
        public async Task A_co_existence_set_up_between_the_batchs_domains_keeps_its_destination_busy()
        {
            var validator = Validator<IMigrationCoExistenceValidator<MigrationValidationParameters>>();
            var batchId = Batch();
            var idle = await validator.Validate(new MigrationValidationParameters { ConfigurationId = batchId });
            // The row's id joins the batch's source and destination domains with an underscore. ON
            // CONFLICT lets the insert succeed over a leftover row.
            host.Execute("INSERT INTO OfficeCoExistence (Id, Status) VALUES ('source.example.com_example.com', 1) ON CONFLICT (Id) DO UPDATE SET Status = 1");

            var busy = await validator.Validate(new MigrationValidationParameters { ConfigurationId = batchId });
            // This batch has the same domains but a GoogleVault destination, and it passes.
            var otherPair = await validator.Validate(new MigrationValidationParameters { ConfigurationId = Batch(MigrationPlatformImport.GoogleVault) });
            // Removed before the asserts, so a failure leaves no busy row behind for other tests.
            host.Execute("DELETE FROM OfficeCoExistence");

            Assert.True(idle.IsSuccess);
            Assert.Equal(MigrationValidationErrorCode.MigrationAlreadyRunningForDestinationEnvironment, busy.ErrorCode);
            Assert.True(otherPair.IsSuccess);
        }
    }
}
