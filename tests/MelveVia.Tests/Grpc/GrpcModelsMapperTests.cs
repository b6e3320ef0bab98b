/*
 * Each test converts a common model with ToGrpcModel, passes it through bytes with Wire and reads
 * it back with FromGrpcModel. This catches fields the mapper drops, proto3 defaults that replace
 * nulls, and the rules for times, unparsable GUIDs and enums cast by number. The last theory
 * checks, for each number a Proto enum defines, that the paired common enum either lacks it or
 * shares a name for it.
 */
using Google.Protobuf;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Utils;
using Proto = MelveVia.Grpc.Proto;
using Xunit;

namespace MelveVia.Tests.Grpc
{
    // The primary and secondary services, the web API and the console exchange these models over
    // gRPC only through GrpcModelsMapper; each test sends a model through the wire format and back.
    public class GrpcModelsMapperTests
    {
        /// <summary>
        /// Serialising and parsing into a new message keeps only what the protobuf wire format
        /// carries, as between processes.
        /// </summary>
        private static T Wire<T>(T message) where T : IMessage<T>, new()
        {
            return new MessageParser<T>(() => new T()).ParseFrom(message.ToByteArray());
        }

        [Fact]
        public void Migration_state_info_crosses_with_its_state_times_stop_reason_and_volume_cap()
        {
            // Times must be UTC to cross; the last-activity time is five minutes after this start.
            var started = new DateTime(2026, 3, 1, 8, 30, 0, DateTimeKind.Utc);
            // CompletedTime holds DateTime.MinValue, which is not UTC yet is expected to cross.
            var model = new MigrationStateInfoExtended
            {
                MigrationStateInfo = new MigrationStateInfo
                {
                    State = MigrationProcessState.Stopping,
                    StartTime = started,
                    LastDatetimeActivityUtc = started.AddMinutes(5),
                    CompletedTime = DateTime.MinValue,
                    CustomerId = Guid.NewGuid(),
                    StopReason = StopReason.ErrorCapLimitExceeded,
                    InProgressNotificationId = 42,
                },
                VolumeCapState = new VolumeCapState
                {
                    Status = VolumeCapStatus.OverLimitAllowed,
                    Capped = true,
                    CapSize = 5_000_000_000,
                    LicenseType = LicenseType.FlamingoTrial,
                    UsedPercentage = 101.5f,
                },
            };

            var back = Wire(model.ToGrpcModel()).FromGrpcModel();

            Assert.Equal(MigrationProcessState.Stopping, back.MigrationStateInfo.State);
            Assert.Equal(started, back.MigrationStateInfo.StartTime);
            // Checked apart because DateTime equality ignores Kind.
            Assert.Equal(DateTimeKind.Utc, back.MigrationStateInfo.LastDatetimeActivityUtc.Kind);
            Assert.Equal(started.AddMinutes(5), back.MigrationStateInfo.LastDatetimeActivityUtc);
            Assert.Equal(model.MigrationStateInfo.CustomerId, back.MigrationStateInfo.CustomerId);
            Assert.Equal(StopReason.ErrorCapLimitExceeded, back.MigrationStateInfo.StopReason);
            // Message was never set and comes back as an empty string, not null.
            Assert.Equal("", back.MigrationStateInfo.Message);
            Assert.Equal(VolumeCapStatus.OverLimitAllowed, back.VolumeCapState.Status);
            // The model sets only the trial license type, and Trial is expected true after the
            // trip.
            Assert.True(back.VolumeCapState.Trial);
            // 5,000,000,000 exceeds int.MaxValue, 2,147,483,647, so the cap size needs a 64-bit
            // field on both sides.
            Assert.Equal(5_000_000_000, back.VolumeCapState.CapSize);
        }

        [Fact]
        public void A_local_time_is_refused_while_the_unset_date_is_sent()
        {
            // A Local time raises ArgumentException, while DateTime.MinValue, whose kind is
            // unspecified, crosses and comes back as MinValue.
            Assert.Throws<ArgumentException>(() => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Local).ToGrpcModel());
            Assert.Equal(DateTime.MinValue, DateTime.MinValue.ToGrpcModel().ToDateTime());
        }

        /// <summary>
        /// No flag, combined flags and a single flag; the whole bit set must come back.
        /// </summary>
        [Theory]
        [InlineData(PendingOperation.None)]
        [InlineData(PendingOperation.UnmoveableMigration | PendingOperation.ProcessingMigrationLogs)]
        [InlineData(PendingOperation.ProcessingMigrationHistory)]
        [InlineData(PendingOperation.UnmoveableMigration | PendingOperation.ProcessingHistoryAndLogs)]
        public void A_heartbeat_brings_the_secondary_state_pending_operations_and_settings(PendingOperation pending)
        {
            // One migration holds one item and another holds none, alongside the settings
            // defaults.
            var heartbeat = new HeartbeatEventArgs
            {
                SessionId = Guid.NewGuid(),
                HostName = "secondary-1",
                Timestamp = new DateTime(2026, 2, 2, 10, 0, 0, DateTimeKind.Utc),
                MaxUsers = 8,
                Version = "5.1",
                PendingOperation = pending,
                State = new Dictionary<string, List<SecondaryServiceProcessingItem>>
                {
                    ["migration-a"] = new()
                    {
                        new() { Id = "user1@example.com", ActiveProcessWorkers = 2, StartTimeUtc = new DateTime(2026, 2, 2, 9, 0, 0, DateTimeKind.Utc) },
                    },
                    ["migration-b"] = new(),
                },
                SecondaryServiceSettingsDefaults = new SecondaryServiceSettingsDefaults { MaxMigrationProcessesPerService = 12, ValidateSslCerts = true },
            };

            var back = Wire(heartbeat.ToGrpcModel()).FromGrpcModel();

            Assert.Equal(pending, back.PendingOperation);
            Assert.Equal(heartbeat.SessionId, back.SessionId);
            // HostName is read back as SlaveName.
            Assert.Equal("secondary-1", back.SlaveName);
            Assert.Equal(heartbeat.Timestamp, back.Timestamp);
            // Protobuf map fields keep no order, so the keys are sorted before comparing.
            Assert.Equal(new[] { "migration-a", "migration-b" }, back.State.Keys.OrderBy(k => k));
            var item = Assert.Single(back.State["migration-a"]);
            Assert.Equal(("user1@example.com", 2), (item.Id, item.ActiveProcessWorkers));
            // An empty item list still keeps its migration key.
            Assert.Empty(back.State["migration-b"]);
            Assert.Equal(12u, back.SecondaryServiceSettingsDefaults.MaxMigrationProcessesPerService);

            heartbeat.SecondaryServiceSettingsDefaults = null;
            // Null defaults stay null rather than becoming an empty object.
            Assert.Null(Wire(heartbeat.ToGrpcModel()).FromGrpcModel().SecondaryServiceSettingsDefaults);
        }

        [Fact]
        public void Items_to_restart_keep_their_order_and_parallel_migration_type()
        {
            // b comes before a, so a sorted result would fail; the second item has no parallel
            // type.
            var bulk = new BulkRestartMigrationItems
            {
                MigrationProcessId = "m-1",
                RetryFailedItemsMode = true,
                Items = { new("b@example.com", ParallelMigrationType.Documents), new("a@example.com") },
            };
            var item = new ItemToMigrate { Id = "a@example.com", MigrationProcessId = "m-1", ParallelMigrationType = ParallelMigrationType.AllExceptDocuments, PreMigrationStepFail = true };

            var bulkBack = Wire(bulk.ToGrpcModel()).FromGrpcModel();
            var itemBack = Wire(item.ToGrpcModel()).FromGrpcModel();

            // Assert.Equal compares the lists element by element, so order and each item's type
            // must survive.
            Assert.Equal(bulk.Items, bulkBack.Items);
            Assert.Equal(("m-1", true), (bulkBack.MigrationProcessId, bulkBack.RetryFailedItemsMode));
            Assert.Equal(ParallelMigrationType.AllExceptDocuments, itemBack.ParallelMigrationType);
            Assert.True(itemBack.PreMigrationStepFail);
        }

        [Fact]
        public void Running_migrations_and_connected_servers_keep_their_states()
        {
            // The server's times are both DateTime.MinValue, taking the unset-date path inside a
            // list.
            var running = new Dictionary<string, MigrationProcessState> { ["m-1"] = MigrationProcessState.Queueing, ["m-2"] = MigrationProcessState.Running };
            var servers = new List<ActiveSecondaryServiceData>
            {
                new() { MachineName = "host-a", Status = SecondaryServiceStatus.VersionDoesNotMatch, PendingOperation = PendingOperation.ProcessingHistoryAndLogs, StartTime = DateTime.MinValue, LastMigrationStartTimeUtc = DateTime.MinValue },
            };

            Assert.Equal(running, Wire(running.ToGrpcModel()).FromGrpcModel());
            var server = Assert.Single(Wire(servers.ToGrpcModel()).FromGrpcModel());
            Assert.Equal(("host-a", SecondaryServiceStatus.VersionDoesNotMatch, PendingOperation.ProcessingHistoryAndLogs),
                (server.MachineName, server.Status, server.PendingOperation));
        }

        [Theory]
        [InlineData(Proto.Enums.Status.Success, true)]
        [InlineData(Proto.Enums.Status.Failed, false)]
        [InlineData((Proto.Enums.Status)7, false)]
        public void Only_a_success_status_counts_as_a_started_migration(Proto.Enums.Status status, bool started)
        {
            // The undefined number 7 crosses as it is and maps to false, like Failed.
            Assert.Equal(started, new Proto.Common.ResponseStatus { Status = status }.FromGrpcModel());
        }

        [Fact]
        public void Identifiers_that_do_not_parse_become_empty_except_for_central_logging()
        {
            // A string that is not a GUID, and an empty project id, both become Guid.Empty.
            Assert.Equal(Guid.Empty, "not-a-guid".FromGrpcModel());
            Assert.Equal(Guid.Empty, new Proto.Services.DeleteArchivedProjectRequest { ProjectId = "" }.FromGrpcModel().ProjectId);
            // Central logging parses strictly: its empty customer id raises FormatException.
            Assert.Throws<FormatException>(() => new Proto.Services.EnableCentralLoggingRequest { CustomerId = "" }.FromGrpcModel());
        }

        [Fact]
        public void A_domain_tool_request_reaches_the_tools_service_with_the_callers_identity()
        {
            var request = new DomainToolsRequest
            {
                ApplicationName = "Project A",
                ProjectId = Guid.NewGuid(),
                CustomerId = Guid.NewGuid(),
                UserId = Guid.NewGuid(),
                SessionId = Guid.NewGuid(),
                IpAddress = "10.0.0.7",
            };

            // The type argument picks which Proto request carries the caller's identity; the same
            // fields come back from it.
            var back = Wire(request.ToGrpcModel<Proto.Services.ClearCacheBoxTokenRequest>()).FromGrpcModel();

            Assert.Equal((request.ApplicationName, request.ProjectId, request.CustomerId, request.UserId, request.SessionId),
                (back.ApplicationName, back.ProjectId, back.CustomerId, back.UserId, back.SessionId));
            Assert.Equal("10.0.0.7", back.IpAddress);
            // UserAgent was never set and comes back empty.
            Assert.Equal("", back.UserAgent);
        }

        [Fact]
        public void A_tool_answer_keeps_its_success_message_and_values()
        {
            // The failed result sets only a status, so its bool value stays false; the other
            // carries a status and a list.
            var cleared = new ActionResult<bool> { Status = new Status(false, "token not found") };
            var folders = new ActionResult<List<string>> { Status = new Status(true), Value = new() { "INBOX", "Sent" } };

            var clearedBack = Wire(cleared.ToGrpcModel()).FromGrpcModel();
            var foldersBack = Wire(folders.ToGrpcModel()).FromGrpcModel();

            // Success follows the status flag, and the message crosses with it.
            Assert.Equal((false, false, "token not found"), (clearedBack.Success, clearedBack.Value, clearedBack.Status.Message));
            Assert.Equal(new[] { "INBOX", "Sent" }, foldersBack.Value);
            Assert.True(foldersBack.Success);
        }

        [Fact]
        public void A_results_page_request_keeps_paging_sorting_and_the_export_side()
        {
            // The second sort column has no direction and is expected back as ascending.
            var parameters = new GetResultsParameters
            {
                ApplicationName = "Project A",
                Paging = new Paging { PageNumber = 3, PageSize = 50, SortColumns = { new() { ColumnName = "Date", SortDirection = SortDirection.Desc }, new() { ColumnName = "Id" } } },
                MigrationItemStatus = MigrationResultType.Failure,
            };

            // true becomes IsExport, and the item status crosses as its int value.
            var request = Wire(parameters.ToGrpcModel(true));
            var paging = request.Paging.FromGrpcModel();
            // Parameters with no paging give zero page number, page size and sort columns, not
            // null.
            var unpaged = Wire(new GetResultsParameters().ToGrpcModel(false)).Paging.FromGrpcModel();

            Assert.True(request.IsExport);
            Assert.Equal((int)MigrationResultType.Failure, request.MigrationItemStatus);
            Assert.Equal((3, 50), (paging.PageNumber, paging.PageSize));
            Assert.Equal(new[] { ("Date", SortDirection.Desc), ("Id", SortDirection.Asc) },
                paging.SortColumns.Select(c => (c.ColumnName, c.SortDirection)));
            Assert.Equal((0, 0, 0), (unpaged.PageNumber, unpaged.PageSize, unpaged.SortColumns.Count));
        }

        [Fact]
        public void A_powershell_function_keeps_its_context_parameters_and_an_unset_timeout()
        {
            // The context loads one script module; Timeout stays null for the first trip.
            var start = new StartPowerShellFunction
            {
                Id = "ps-1",
                Context = new PowerShellFunctionContext { Function = "Get-Mailbox", LoadModules = new List<ScriptReference> { new() { Type = ScriptType.Script, Script = "x.psm1" } } },
                ContextParameters = new Dictionary<string, object> { ["tenant"] = "contoso" },
            };

            var back = Wire(start.ToGrpcModel()).FromGrpcModel();
            // Timeout is set only after the first conversion, so back has none and timed has three
            // minutes.
            start.Timeout = TimeSpan.FromMinutes(3);
            var timed = Wire(start.ToGrpcModel()).FromGrpcModel();

            Assert.Null(back.Timeout);
            Assert.Equal(TimeSpan.FromMinutes(3), timed.Timeout);
            // Context parameter values are objects, so their string forms are compared.
            Assert.Equal("contoso", back.ContextParameters["tenant"].ToString());
            Assert.Equal(("Get-Mailbox", ScriptType.Script, "x.psm1"), (back.Context.Function, back.Context.LoadModules[0].Type, back.Context.LoadModules[0].Script));
        }

        /// <summary>
        /// Each pair is a common enum and the Proto enum it is cast to by number.
        /// </summary>
        public static TheoryData<Type, Type> EnumsCastByNumber => new()
        {
            { typeof(MigrationProcessState), typeof(Proto.Enums.MigrationProcessState) },
            { typeof(StopReason), typeof(Proto.Enums.StopReason) },
            { typeof(ResultStatus), typeof(Proto.Enums.ResultStatus) },
            { typeof(ScheduleType), typeof(Proto.Enums.ScheduleType) },
            { typeof(EventLogLevel), typeof(Proto.Enums.EventLogLevel) },
            { typeof(VolumeCapStatus), typeof(Proto.Enums.VolumeCapStatus) },
            { typeof(LicenseType), typeof(Proto.Enums.LicenceType) },
            { typeof(SecondaryServiceStatus), typeof(Proto.Enums.SecondaryServerStatus) },
            { typeof(EnvironmentScannerStatus), typeof(Proto.Enums.EnvironmentScannerStatus) },
            { typeof(EnvironmentScanReportType), typeof(Proto.Enums.EnvironmentScanReportType) },
            { typeof(ExportMigrationHistoryFromRedisToSqliteState), typeof(Proto.Enums.ExportMigrationHistoryFromRedisToSqliteState) },
            { typeof(TestConnnectionType), typeof(Proto.Enums.TestConnectionType) },
            { typeof(TestConnectionStatus), typeof(Proto.Enums.TestConnectionStatus) },
            { typeof(LargeFileUploadState), typeof(Proto.Enums.LargeFileUploadState) },
            { typeof(GenerateReportState), typeof(Proto.Enums.GenerateReportState) },
        };

        // The mapper casts these enums by number, so a number both sides define must mean the same.
        [Theory]
        [MemberData(nameof(EnumsCastByNumber))]
        public void Each_number_both_enums_define_has_the_same_name_on_both_sides(Type common, Type proto)
        {
            // Walk each distinct number the Proto enum defines, so aliases of one number are
            // checked once.
            foreach (var value in Enum.GetValues(proto).Cast<object>().Select(Convert.ToInt32).Distinct())
            {
                // Names the common enum gives that number; empty when it lacks it.
                var commonNames = Enum.GetNames(common).Where(n => Convert.ToInt32(Enum.Parse(common, n)) == value).ToList();
                var protoNames = Enum.GetNames(proto).Where(n => Convert.ToInt32(Enum.Parse(proto, n)) == value);
                // The pair passes when the common enum lacks the number or shares at least one
                // name for it; a failure message names the common enum and the number, such as
                // "StopReason 3".
                Assert.True(commonNames.Count == 0 || commonNames.Intersect(protoNames).Any(), $"{common.Name} {value}");
            }
        }
    }
}
