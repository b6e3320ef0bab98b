/*
 * Converts between the application's own request, result and event models and the generated
 * protobuf messages sent over gRPC, in both directions. ToGrpcModel overloads build wire messages
 * and FromGrpcModel overloads rebuild models from them, with public mappers calling private ones
 * for nested parts such as paging, sort columns, result items, test results, script references and
 * server data. A few shared helpers handle the wire rules: ToGrpcString turns null strings into
 * empty ones, FromGrpcModel(string) parses identifier text into a Guid without throwing, and
 * ToGrpcModel(DateTime) feeds Timestamps. Enums cross by numeric cast, lists become repeated
 * fields, dictionaries become map fields, and free-form parameter dictionaries travel as
 * Newtonsoft JSON text. The class holds no state, so the methods can be called in any order; the
 * PendingOperation overload writes into a repeated field the caller passes instead of returning
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using Google.Protobuf.Collections;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Grpc.Proto.Services;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Proto.ResultsLogs;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Utils;

/// <summary>
/// This class defines mappring to convert gRpc models to normal models and vice versa.
/// </summary>
public static partial class GrpcModelsMapper
{
    /// <summary>
    /// Copies each item through the private ItemResultModel mapper into Results, in list order.
    /// TotalCount is copied as given rather than counted, so for one page of a larger set it can
    /// exceed Results.Count, for example 25 items with TotalCount 340. Items is enumerated directly
    /// and must be non-null.
    /// </summary>
    public static ResultsResponse ToGrpcModel (this ItemResultWrapper model)
    {
        var result = new ResultsResponse ();
        model.Items.ToList ().ForEach (x => result.Results.Add (ToGrpcModel (x)));
        result.TotalCount = model.TotalCount;
        return result;
    }

    /// <summary>
    /// Nullable strings go through ToGrpcString because generated protobuf string setters reject
    /// null. The two enums cross as their underlying int values, so the receiver must read them
    /// with the same numbering.
    /// </summary>
    public static FileRequest ToGrpcModel (this GetLogsParameters model)
    {
        return new FileRequest ()
        {
            CustomerId = model.CustomerId.ToString (),
            LogType = (int)model.LogType,
            ApplicationName = ToGrpcString (model.ApplicationName),
            ConfigurationId = ToGrpcString (model.ConfigurationId),
            ConfigurationName = ToGrpcString (model.ConfigurationName),
            ExportUserName = ToGrpcString (model.ExportUserName),
            ParallelMigrationMode = model.ParallelMigrationMode,
            ParallelMigrationType = (int)model.ParallelMigrationType,
        };
    }

    /// <summary>
    /// isExport comes from the caller, not from the parameters object, so the same parameters can
    /// drive both a normal listing and an export. Paging goes through the private mapper, which
    /// turns a null Paging into an empty ProtoPaging with zero page number and size instead of
    /// leaving the field unset.
    /// </summary>
    public static ResultsRequest ToGrpcModel (
        this GetResultsParameters model,
        bool isExport)
    {
        return new ()
        {
            ApplicationName = ToGrpcString (model.ApplicationName),
            CustomerFolderPath = ToGrpcString (model.CustomerFolderPath),
            UserId = ToGrpcString (model.UserId),
            Paging = ToGrpcModel (model.Paging),
            IsExport = isExport,
            Search = ToGrpcString (model.Search),
            ParallelMigrationType = (int)model.ParallelMigrationType,
            MigrationItemStatus = (int)model.MigrationItemStatus,
        };
    }

    public static StopPowerShellFunctionRequest ToGrpcModel (this StopPowerShellFunction model)
    {
        // Status and Output are read from model.Output with null-conditional access, so a missing
        // Output, or a missing Status or Value inside it, is sent as Success false with empty
        // strings instead of failing. ContextParameters is sent as Newtonsoft JSON text; a null
        // dictionary becomes the literal JSON null, which the FromGrpcModel counterpart turns back
        // into a null dictionary.
        return new ()
        {
            Id = model.Id,
            CustomerId = model.CustomerId.ToString (),
            UserId = model.UserId.ToString (),
            ConfigurationId = model.ConfigurationId.ToString (),
            Context = ToGrpcModel (model.Context),
            ContexParametersJson = JsonConvert.SerializeObject (model.ContextParameters),
            Status = new ()
            {
                Success = model.Output?.Success ?? false,
                Message = ToGrpcString (model.Output?.Status?.Message),
            },
            Output = ToGrpcString (model.Output?.Value?.Value),
        };
    }
    /// <summary>
    /// Success is read from model.Success, while the message comes from model.Status, which must be
    /// non-null. A null Value is sent as an empty string;
    /// FromGrpcModel(RunPowerShellFunctionResponse) always rebuilds a non-null output object
    /// holding that string.
    /// </summary>
    public static RunPowerShellFunctionResponse ToGrpcModel (this ActionResult<PowerShellReturnOutput> model)
    {
        return new ()
        {
            Status = new ()
            {
                Success = model.Success,
                Message = ToGrpcString (model.Status.Message),
            },
            Value = ToGrpcString (model.Value?.Value),
        };
    }
    /// <summary>
    /// Folder names are added only when Value is non-null, so a null list and an empty list both
    /// arrive as an empty repeated field, and the FromGrpcModel counterpart returns an empty list
    /// for both. Each null name is sent as an empty string.
    /// </summary>
    public static GetImapFoldersResponse ToGrpcModel (this ActionResult<List<string>> model)
    {
        var result = new GetImapFoldersResponse ()
        {
            Status = new ()
            {
                Success = model.Success,
                Message = ToGrpcString (model.Status.Message),
            },
        };
        model.Value?.ForEach (f => result.Folders.Add (ToGrpcString (f)));
        return result;
    }

    /// <summary>
    /// Unlike the other ActionResult mappers, both the message and the flag come from model.Status
    /// here. The bool Value itself is not carried: FromGrpcModel(ToolResponseStatus) sets Value to
    /// the received Success, so a result with Success true and Value false arrives with Value true.
    /// </summary>
    public static ToolResponseStatus ToGrpcModel (this ActionResult<bool> model)
    {
        return new ()
        {
            Message = ToGrpcString (model.Status.Message),
            Success = model.Status.Success,
        };
    }

    /// <summary>
    /// The state crosses as a numeric enum cast in each direction, so the local and proto
    /// ImportMigrationItemsState enums must keep the same numbers; a value with no match is still
    /// cast and carried as a bare number.
    /// </summary>
    public static CheckImportMigrationStateResponse ToGrpcModel (this ActionResult<ImportMigrationItemsState> model)
    {
        return new ()
        {
            Status = new ()
            {
                Success = model.Success,
                Message = ToGrpcString (model.Status.Message),
            },
            State = (MelveVia.Grpc.Proto.Enums.ImportMigrationItemsState)model.Value,
        };
    }

    /// <summary>
    /// Produces a status block plus one entry per deleted history item, each mapped through the
    /// private DeleteMigrationHistoryItemResult mapper, which sends null strings as empty ones.
    /// </summary>
    public static ClearMigrationHistoryResponse ToGrpcModel (this ActionResult<DeleteMigrationHistoryResult> model)
    {
        var result = new ClearMigrationHistoryResponse ()
        {
            Status = new ()
            {
                Success = model.Success,
                Message = ToGrpcString (model.Status.Message),
            },
        };
        // model.Value is dereferenced directly and must be non-null; only its item list may be
        // null, which sends no items and arrives as an empty list.
        model.Value.DeletedHistoryItems?.ForEach (s => result.DeletedHistoryItems.Add (ToGrpcModel (s)));
        return result;
    }

    /// <summary>
    /// Same shape as the history-clearing response: the status from the ActionResult, then one
    /// entry per deleted space through the private item-result mapper.
    /// </summary>
    public static DeleteGoogleSpaceResponse ToGrpcModel (this ActionResult<DeleteGoogleSpaceResult> model)
    {
        var result = new DeleteGoogleSpaceResponse ()
        {
            Status = new ()
            {
                Success = model.Success,
                Message = ToGrpcString (model.Status.Message),
            },
        };
        // As in the history case, Value must be non-null and only the inner list may be null.
        model.Value.DeletedSpaces?.ForEach (s => result.DeletedSpaces.Add (ToGrpcModel (s)));
        return result;
    }

    /// <summary>
    /// Identifiers go out as their ToString text and are parsed back with FromGrpcModel(string) on
    /// the receiving side. ContextParameters travels as Newtonsoft JSON, so on the way back its
    /// values come out as Newtonsoft's generic types, such as long for whole numbers and JObject
    /// for nested objects, rather than their original CLR types.
    /// </summary>
    public static StartPowerShellFunctionRequest ToGrpcModel (this StartPowerShellFunction model)
    {
        // A null Timeout is encoded as the Duration of TimeSpan.MinValue, the sentinel the
        // FromGrpcModel(StartPowerShellFunctionRequest) counterpart checks for; any real timeout
        // is converted unchanged.
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            UserId = model.UserId.ToString (),
            ProjectId = model.ProjectId.ToString (),
            ConfigurationId = model.ConfigurationId.ToString (),
            ContexParametersJson = JsonConvert.SerializeObject (model.ContextParameters),
            Context = ToGrpcModel (model.Context),
            Id = ToGrpcString (model.Id),
            PlatformConnectionId = model.PlatformConnectionId,
            Timeout = ToGrpcModel (model.Timeout ?? TimeSpan.MinValue),
        };
    }

    /// <summary>
    /// ConfigurationId is nullable here; null is sent as an empty string, which
    /// FromGrpcModel(string) on the receiver cannot parse, so it comes back as Guid.Empty rather
    /// than null.
    /// </summary>
    public static RunPowerShellScriptRequest ToGrpcModel (this ExecutePowershellParametersDto model)
    {
        var result = new RunPowerShellScriptRequest ()
        {
            CheckUsersOnly = model.CheckUsersOnly,
            ConfigurationId = ToGrpcString (model.ConfigurationId?.ToString() ?? null),
            IsImport = model.IsImport,
            Script = ToGrpcString (model.Script),
            Step = ToGrpcString (model.Step),
            ThrowException = model.ThrowException,
        };
        // Replacement variables travel as a repeated list of key/value pairs, not a map, so their
        // order and any repeated keys survive the round trip; a null collection sends none. Keys
        // are assigned as they are, values go through ToGrpcString.
        if (model.ReplacementVars != null)
        {
            foreach (var c in model.ReplacementVars)
            {
                result.ReplacementVars.Add (new KeyValuePairString ()
                {
                    Key = c.Key,
                    Value = ToGrpcString (c.Value),
                });
            }
        }
        return result;
    }

    /// <summary>
    /// Parameters is serialized to JSON text with Newtonsoft, the same way as ContextParameters in
    /// the start and stop requests. Each script and module reference goes through the private
    /// ScriptReference mapper.
    /// </summary>
    public static RunPowerShellFunctionRequest ToGrpcModel (this PowerShellFunctionContext model)
    {
        var result = new RunPowerShellFunctionRequest ()
        {
            Debug = model.Debug,
            Function = ToGrpcString (model.Function),
            ParametersJson = JsonConvert.SerializeObject (model.Parameters),
            SetExecutionPolicyUnrestricted = model.SetExecutionPolicyUnrestricted,
            Step = ToGrpcString (model.Step),
            ThrowExceptions = model.ThrowExceptions,
            Verbose = model.Verbose,
        };
        // Null script and module lists are skipped, leaving empty repeated fields; the
        // FromGrpcModel counterpart therefore returns empty lists, not null, for them.
        if (model.LoadScripts != null)
        {
            foreach (var c in model.LoadScripts)
            {
                result.LoadScripts.Add (ToGrpcModel (c));
            }
        }
        if (model.LoadModules != null)
        {
            foreach (var c in model.LoadModules)
            {
                result.LoadModules.Add (ToGrpcModel (c));
            }
        }
        return result;
    }

    /// <summary>
    /// The flat model carries the caller's identity (customer, session, user, IP address, user
    /// agent) as its own properties; the wire message nests them in a UserContext. The tool and
    /// test-connection request mappers below repeat this nesting, and their FromGrpcModel
    /// counterparts read the fields back out of UserContext.
    /// </summary>
    public static Proto.Services.ImportMigrationItemsFromSourceRequest ToGrpcModel (this Common.Models.ImportMigrationItemsFromSourceRequest model)
    {
        return new ()
        {
            ConfigurationId = model.ConfigurationId.ToString (),
            Overwrite = model.Overwrite,
            ApplicationName = model.ApplicationName,
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
    }

    /// <summary>
    /// Maps the shared BaseToolsRequest onto GetImapFoldersRequest with the same UserContext
    /// nesting as the import request; the configuration id goes out as text.
    /// </summary>
    public static GetImapFoldersRequest ToGrpcModel (this BaseToolsRequest model)
    {
        return new ()
        {
            ConfigurationId = model.ConfigurationId.ToString (),
            ApplicationName = model.ApplicationName,
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
    }

    /// <summary>
    /// Besides the UserContext block, the project id crosses as its ToString text and is parsed
    /// back into a Guid by the receiver.
    /// </summary>
    public static ClearMigrationHistoryRequest ToGrpcModel (this ClearHistoryRequest model)
    {
        var result = new ClearMigrationHistoryRequest ()
        {
            ApplicationName = ToGrpcString (model.ApplicationName),
            ProjectId = model.ProjectId.ToString (),
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
        // Ids are copied one by one into the repeated field; a null list sends none, and the
        // FromGrpcModel counterpart then returns an empty list rather than null.
        model.Ids?.ForEach (s => result.Ids.Add (s));
        return result;
    }

    /// <summary>
    /// Same layout as the history-clearing request: application name, project id text, UserContext
    /// and a list of ids.
    /// </summary>
    public static DeleteGoogleSpacesRequest ToGrpcModel (this DeleteGoogleSpaceRequest model)
    {
        var result = new DeleteGoogleSpacesRequest ()
        {
            ApplicationName = ToGrpcString (model.ApplicationName),
            ProjectId = model.ProjectId.ToString (),
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
        // A null Ids list sends an empty field, which the receiver reads back as an empty list.
        model.Ids?.ForEach (s => result.Ids.Add (s));
        return result;
    }

    /// <summary>
    /// The test status goes through the private Status mapper, which writes the message into the
    /// proto field Messgage; each test result goes through the private TestResultModel mapper,
    /// which keeps a null ExtraInformation as null.
    /// </summary>
    public static GetProgressResponse ToGrpcModel (this ConnectionTestResultModel model)
    {
        var result = new GetProgressResponse ()
        {
            Completed = model.Completed,
            Status = ToGrpcModel (model.Status),
            TestNotFound = model.TestNotFound,
            TestConnectionType = (MelveVia.Grpc.Proto.Enums.TestConnectionType)model.TestConnectionType,
        };
        // A null Results list sends no entries; FromGrpcModel(GetProgressResponse) always produces
        // a list, so the receiver sees it as empty.
        if (model.Results != null)
        {
            model.Results.ForEach (x => result.Results.Add (ToGrpcModel (x)));
        }
        return result;
    }

    /// <summary>
    /// The task id returned here is what the progress and stop requests later send to identify the
    /// running test; a null id goes out as an empty string.
    /// </summary>
    public static StartTestResponse ToGrpcModel (this TestStartModel model)
    {
        return new ()
        {
            TaskId = ToGrpcString (model.TaskId),
        };
    }

    /// <summary>
    /// TestType crosses as a numeric cast to the proto TestConnectionType, and the FromGrpcModel
    /// counterpart casts it back to TestConnnectionType, so both enums must keep the same
    /// numbering. PlatformConnectionId is assigned directly.
    /// </summary>
    public static StartTestRequest ToGrpcModel (this TestConnectionRequest model)
    {
        return new ()
        {
            ApplicationName = ToGrpcString (model.ApplicationName),
            ConfigurationId = model.ConfigurationId.ToString (),
            EmailSendTestConnection = model.EmailSendTestConnnection,
            TestType = (MelveVia.Grpc.Proto.Enums.TestConnectionType)model.TestType,
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
            PlatformConnectionId = model.PlatformConnectionId,
        };
    }

    /// <summary>
    /// The progress and stop requests identify a running test only by TaskId plus the usual
    /// UserContext.
    /// </summary>
    public static GetProgressRequest ToGrpcModel (this TestConnectionProgressRequest model)
    {
        return new ()
        {
            TaskId = ToGrpcString (model.TaskId),
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
    }

    public static StopTestRequest ToGrpcModel (this TestConnectionStopRequest model)
    {
        return new ()
        {
            TaskId = ToGrpcString (model.TaskId),
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
    }

    /// <summary>
    /// Customer, project and user identities go out as ToString text and are parsed back with
    /// FromGrpcModel(string), which yields Guid.Empty for text that does not parse instead of
    /// throwing.
    /// </summary>
    public static DeleteArchivedProjectRequest ToGrpcModel (this DeleteArchivedProjectEvent model)
    {
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            ProjectId = model.ProjectId.ToString (),
            UserId = model.UserId.ToString (),
        };
    }

    public static DeleteConfigBatchRequest ToGrpcModel (this DeleteConfigBatchEvent model)
    {
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            ConfigurationId = model.ConfigurationId.ToString (),
            UserId = model.UserId.ToString (),
        };
    }

    /// <summary>
    /// ArchiveId is copied as is in this direction and in the FromGrpcModel counterpart below, with
    /// no null conversion.
    /// </summary>
    public static Proto.Services.DeleteMigrationReportRequest ToGrpcModel(this Common.Models.DeleteMigrationReportRequest model)
    {
        return new()
        {
            ArchiveId = model.ArchiveId
        };
    }

    public static Common.Models.DeleteMigrationReportRequest FromGrpcModel(this Proto.Services.DeleteMigrationReportRequest model)
    {
        return new()
        {
            ArchiveId = model.ArchiveId
        };
    }

    /// <summary>
    /// Identity fields are read from UserContext, so the message must carry one; the ToGrpcModel
    /// counterpart always sets it. Ids is copied into a new list, so the model does not share the
    /// message's repeated field.
    /// </summary>
    public static Common.Models.DeleteGoogleSpaceRequest FromGrpcModel(
        this DeleteGoogleSpacesRequest model)
    {
        return new Common.Models.DeleteGoogleSpaceRequest ()
        {
            ApplicationName = model.ApplicationName,
            Ids = model.Ids?.Select(ss => ss).ToList(),
            ProjectId = FromGrpcModel(model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// MigrationId is sent as text and State as a numeric enum cast;
    /// FromGrpcModel(PublishOverallStateChangedRequest) reverses both.
    /// </summary>
    public static PublishOverallStateChangedRequest ToGrpcModel (this OverallMigrationStateInfo model)
    {
        return new ()
        {
            MigrationId = ToGrpcString (model.MigrationId),
            State = (MelveVia.Grpc.Proto.Enums.MigrationProcessState)model.State,
        };
    }

    /// <summary>
    /// CustomerId and UserId are nullable; null becomes an empty string, which the FromGrpcModel
    /// counterpart parses back as Guid.Empty, so null does not survive the round trip.
    /// </summary>
    public static PublishNewNotificationRequest ToGrpcModel (this NewNotificationInfo model)
    {
        return new ()
        {
            CustmerId = ToGrpcString (model.CustomerId?.ToString()),
            Level = (MelveVia.Grpc.Proto.Enums.NotificationLevel)model.Level,
            UserId = ToGrpcString (model.UserId?.ToString()),
        };
    }

    /// <summary>
    /// A null GeneratedOn becomes default(DateTime), which equals DateTime.MinValue and so takes
    /// the MinValue branch of ToGrpcModel(DateTime); the receiver then gets a timestamp rather than
    /// null. The configuration id travels in the proto MigrationId field.
    /// </summary>
    public static PublishGenerateReportCompletedRequest ToGrpcModel (this GenerateReportCompletedInfo model)
    {
        return new ()
        {
            GeneratedOn = ToGrpcModel (model.GeneratedOn ?? default (DateTime)),
            MigrationId = model.ConfigurationId.ToString (),
            MigrationItemId = ToGrpcString (model.MigrationItemId),
            State = (MelveVia.Grpc.Proto.Enums.GenerateReportState)model.GenerateReportState,
        };
    }

    /// <summary>
    /// Only the export state is carried, as a numeric enum cast.
    /// </summary>
    public static PublishExportRedisMigrationHistoryCompletedRequest ToGrpcModel (this ExportRedisMigrationHistoryCompletedInfo model)
    {
        return new ()
        {
            State = (MelveVia.Grpc.Proto.Enums.ExportMigrationHistoryFromRedisToSqliteState)model.State,
        };
    }

    /// <summary>
    /// A null SourceConnectionId is sent as 0, and the FromGrpcModel counterpart assigns that 0
    /// back, so null and 0 cannot be told apart after the trip. The configuration id travels in
    /// MigrationId.
    /// </summary>
    public static PublishEnvironmentScanStateChangedRequest ToGrpcModel (this EnvironmentScanStateChangedInfo model)
    {
        return new ()
        {
            MigrationId = model.ConfigurationId.ToString (),
            State = (MelveVia.Grpc.Proto.Enums.EnvironmentScannerStatus)model.State,
            ProjectId = model.ProjectId.ToString (),
            SourceConnectionId = model.SourceConnectionId ?? default(int),
        };
    }

    public static PublishArchivedProjectDeletedRequest ToGrpcModel (this ArchivedProjectDeletedInfo model)
    {
        return new ()
        {
            ProjectId = model.ProjectId.ToString (),
        };
    }

    /// <summary>
    /// Each exception text field goes through ToGrpcString, so missing parts such as a null stack
    /// trace arrive as empty strings; FromGrpcModel(OnSecondaryMigrationServiceErrorRequest) copies
    /// them back unchanged.
    /// </summary>
    public static OnSecondaryMigrationServiceErrorRequest ToGrpcModel (this ErrorMessageEvent model)
    {
        return new ()
        {
            ExceptionMessage = ToGrpcString (model.ExceptionMessage),
            ExceptionStackTrace = ToGrpcString (model.ExceptionStackTrace),
            ExceptionType = ToGrpcString (model.ExceptionType),
            SerializedMessage = ToGrpcString (model.SerializedMessage),
            TypeMessage = ToGrpcString (model.TypeMessage),
        };
    }

    /// <summary>
    /// StartTimeUtc goes through ToGrpcModel(DateTime), so it must be of Utc kind unless it is
    /// DateTime.MinValue.
    /// </summary>
    public static Proto.Services.SecondaryServiceProcessingItem ToGrpcModel (this Common.Models.SecondaryServiceProcessingItem model)
    {
        return new()
        {
            Id = ToGrpcString (model.Id),
            ActiveProcessWorkers = model.ActiveProcessWorkers,
            StartTimeUtc = ToGrpcModel (model.StartTimeUtc),
        };
    }

    /// <summary>
    /// The configuration id travels in MigrationId; the status falls back to the default
    /// EnvironmentScannerStatus when the null-conditional read yields null.
    /// </summary>
    public static EnvironmentMigrationScanStatusResponse ToGrpcModel (this EnvironmentMigrationScanStatusModel model)
    {
        return new ()
        {
            MigrationId = ToGrpcString (model.ConfigurationId.ToString()),
            Status = (MelveVia.Grpc.Proto.Enums.EnvironmentScannerStatus)(model?.Status ?? default (EnvironmentScannerStatus)),
        };
    }

    /// <summary>
    /// Each entry becomes one map entry with the state cast numerically. The keys come from a
    /// Dictionary and so are unique, which keeps the map's Add from meeting a duplicate key.
    /// </summary>
    public static RunningMigrationsResponse ToGrpcModel (this Dictionary<string, MigrationProcessState> model)
    {
        var result = new RunningMigrationsResponse ();
        foreach (var s in model)
        {
            result.Migrations.Add (s.Key, (MelveVia.Grpc.Proto.Enums.MigrationProcessState)s.Value);
        }
        return result;
    }

    /// <summary>
    /// Each server entry goes through the private ActiveSecondaryServiceData mapper in list order;
    /// the list must be non-null.
    /// </summary>
    public static ActiveSecondaryServersDataResponse ToGrpcModel (this List<ActiveSecondaryServiceData> model)
    {
        var result = new ActiveSecondaryServersDataResponse ();
        model.ForEach (x => result.Servers.Add (ToGrpcModel (x)));
        return result;
    }

    /// <summary>
    /// Timestamp.FromDateTime only accepts DateTime values of Utc kind. DateTime.MinValue, which is
    /// also what default(DateTime) gives, has Unspecified kind, so it is converted to UTC first;
    /// this is the branch a null GeneratedOn reaches through the report mapper.
    /// </summary>
    public static Timestamp ToGrpcModel (this DateTime model)
    {
        if (model == DateTime.MinValue)
        {
            return Timestamp.FromDateTime (DateTime.MinValue.ToUniversalTime ());
        }
        // Any other value is passed through unconverted, so callers must supply Utc-kind times; a
        // Local or Unspecified value makes FromDateTime throw ArgumentException.
        return Timestamp.FromDateTime (model);
    }

    /// <summary>
    /// Expands the flags into the repeated-enum form carried by the heartbeat request, which the
    /// private FromGrpcModel(RepeatedField) reads back, appending to the caller's field in a fixed
    /// order: UnmoveableMigration first, then the combined history-and-logs value or its two parts.
    /// For example, UnmoveableMigration | ProcessingMigrationLogs appends UnmoveableMigration and
    /// then ProcessingMigrationLogs.
    /// </summary>
    public static void ToGrpcModel (this PendingOperation pendingOperation, RepeatedField<MelveVia.Grpc.Proto.Enums.PendingOperation> result)
    {
        if (pendingOperation.HasFlag (PendingOperation.UnmoveableMigration))
        {
            result.Add (MelveVia.Grpc.Proto.Enums.PendingOperation.UnmoveableMigration);
        }
        // When HasFlag reports ProcessingHistoryAndLogs, only that combined value is added and the
        // separate logs and history checks are skipped, so this method never adds the combined
        // value together with either part.
        if (pendingOperation.HasFlag (PendingOperation.ProcessingHistoryAndLogs))
        {
            result.Add (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingHistoryAndLogs);
        }
        else
        {
            if (pendingOperation.HasFlag (PendingOperation.ProcessingMigrationLogs))
            {
                result.Add (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingMigrationLogs);
            }
            if (pendingOperation.HasFlag (PendingOperation.ProcessingMigrationHistory))
            {
                result.Add (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingMigrationHistory);
            }
        }
        // None is added only when the field is still empty, and the count includes any entries the
        // caller put there before the call; the receiving side ignores None when it rebuilds the
        // flags.
        if (result.Count == 0)
        {
            result.Add (MelveVia.Grpc.Proto.Enums.PendingOperation.None);
        }
    }

    /// <summary>
    /// Combines the state mapper below with the private VolumeCapState mapper; both parts are
    /// dereferenced and must be non-null.
    /// </summary>
    public static MigrationStateInfoExtendedResponse ToGrpcModel (this MigrationStateInfoExtended model)
    {
        return new MigrationStateInfoExtendedResponse ()
        {
            MigrationStateInfo = ToGrpcModel (model.MigrationStateInfo),
            VolumeCapState = ToGrpcModel (model.VolumeCapState),
        };
    }

    /// <summary>
    /// The three DateTime fields go through ToGrpcModel(DateTime), so each must be of Utc kind or
    /// exactly DateTime.MinValue. State and StopReason cross as numeric casts that
    /// FromGrpcModel(MigrationStateInfoResponse) reverses.
    /// </summary>
    public static MigrationStateInfoResponse ToGrpcModel (this MigrationStateInfo model)
    {
        return new MigrationStateInfoResponse ()
        {
            CompletedTime = ToGrpcModel (model.CompletedTime),
            ConfigurationName = ToGrpcString (model.ConfigurationName),
            CustomerId = model.CustomerId.ToString (),
            Destination = ToGrpcString (model.Destination),
            InProgressNotificationId = model.InProgressNotificationId,
            LastDatetimeActivityUtc = ToGrpcModel (model.LastDatetimeActivityUtc),
            Message = ToGrpcString (model.Message),
            Source = ToGrpcString (model.Source),
            StartTime = ToGrpcModel (model.StartTime),
            State = (MelveVia.Grpc.Proto.Enums.MigrationProcessState)model.State,
            StopReason = (MelveVia.Grpc.Proto.Enums.StopReason)model.StopReason,
        };
    }

    /// <summary>
    /// The configuration id travels in the proto MigrationId field here, as in the start request
    /// below; the FromGrpcModel counterparts parse it back into ConfigurationId.
    /// </summary>
    public static StopOfficeCoExistenceRequest ToGrpcModel (this StopOfficeCoExistence model)
    {
        return new ()
        {
            Id = ToGrpcString (model.Id),
            MigrationId = model.ConfigurationId.ToString (),
        };
    }

    public static StartOfficeCoExistenceRequest ToGrpcModel (this StartOfficeCoExistence model)
    {
        return new ()
        {
            Id = ToGrpcString (model.Id),
            CleanupContacts = model.CleanupContacts,
            CustomerId = model.CustomerId.ToString (),
            MigrationId = model.ConfigurationId.ToString (),
            ProjectId = model.ProjectId.ToString (),
            UserId = model.UserId.ToString (),
        };
    }

    /// <summary>
    /// The two publish requests keep the configuration id in a field named ConfigurationId, while
    /// MigrationReadinessScanRequest below uses MigrationId; each FromGrpcModel counterpart reads
    /// the matching field.
    /// </summary>
    public static Proto.Services.PublishPollingMigrationReadinessScanRequest ToGrpcModel (this Common.Models.PublishPollingMigrationReadinessScanRequest model)
    {
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            ConfigurationId = model.ConfigurationId.ToString (),
            Id = ToGrpcString (model.Id),
            UserId = model.UserId.ToString (),
        };
    }

    public static Proto.Services.PublishCompleteMigrationReadinessScanRequest ToGrpcModel (this Common.Models.PublishCompleteMigrationReadinessScanRequest model)
    {
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            ConfigurationId = model.ConfigurationId.ToString (),
            Id = ToGrpcString (model.Id),
            UserId = model.UserId.ToString (),
        };
    }

    /// <summary>
    /// The configuration id goes into MigrationId and is read back from there by the FromGrpcModel
    /// counterpart.
    /// </summary>
    public static Proto.Services.MigrationReadinessScanRequest ToGrpcModel (this Common.Models.MigrationReadinessScanRequest model)
    {
        return new ()
        {
            CustomerId = model.CustomerId.ToString (),
            MigrationId = model.ConfigurationId.ToString (),
            Id = ToGrpcString (model.Id),
            UserId = model.UserId.ToString (),
        };
    }

    /// <summary>
    /// Flattens the scan options into top-level fields of the proto request. Options is
    /// dereferenced directly for most fields, so it must be non-null; the null-conditional reads on
    /// the first few only pick defaults for those fields. UseScanDataForEstimate is written to the
    /// proto field UseScaDataForEstimate.
    /// </summary>
    public static Proto.Services.EnvironmentScanRequest ToGrpcModel (this Common.Models.EnvironmentScanRequest model)
    {
        // The four date bounds go through ToGrpcModel(DateTime), so each must be of Utc kind or
        // DateTime.MinValue; the receiver gets them back as Utc-kind values from
        // Timestamp.ToDateTime.
        var result = new Proto.Services.EnvironmentScanRequest ()
        {
            CustomerId = model.CustomerId.ToString (),
            ExportDomainName = ToGrpcString (model.ExportDomainName),
            MaxThreads = model.Options?.MaxThreads ?? default (int),
            MigrationId = model.ConfigurationId.ToString (),
            ReportOnFilePermissions = model.Options?.ReportOnFilePermissions ?? default (bool),
            ScanSourceOption = (MelveVia.Grpc.Proto.Enums.ScanSourceOption)model.Options.ScanSourceOption,
            ScanType = (MelveVia.Grpc.Proto.Enums.EnvironmentScanType)model.Options.ScanType,
            UserId = model.UserId.ToString (),
            UseScaDataForEstimate = model.Options?.UseScanDataForEstimate ?? default (bool),
            ReportType = (MelveVia.Grpc.Proto.Enums.EnvironmentScanReportType)model.Options.ReportType,
            IsTrial = model.Options.IsTrial,
            RetryFailedUsers = model.Options.RetryFailedUsers,
            DomainLevelScan = model.Options.DomainLevelScan,
            ImportMigrationItems = model.Options.ImportMigrationItems,
            EmailFromDateTime = ToGrpcModel (model.Options.EmailFromDateTime),
            EmailToDateTime = ToGrpcModel (model.Options.EmailToDateTime),
            FilesFromDateTime = ToGrpcModel (model.Options.FilesFromDateTime),
            FilesToDateTime = ToGrpcModel (model.Options.FilesToDateTime),
        };
        // A null EntityTypesToScan list sends no entries; the FromGrpcModel counterpart always
        // builds a list, so it arrives empty.
        model.Options.EntityTypesToScan?.ForEach (s => result.EntityTypesToScan.Add (s));
        return result;
    }

    public static MigrationRequest ToGrpcModel (this StartMigrationRequest model)
    {
        return new ()
        {
            MigrationId = ToGrpcString (model.MigrationId),
        };
    }

    /// <summary>
    /// MigrationProcessId travels in the proto MigrationId field and ParallelMigrationType as its
    /// int value; FromGrpcModel(ItemToMigrateRequest) maps both back.
    /// </summary>
    public static ItemToMigrateRequest ToGrpcModel (this ItemToMigrate model)
    {
        return new ()
        {
            Id = ToGrpcString (model.Id),
            MigrationId = ToGrpcString (model.MigrationProcessId),
            EnableTrace = model.EnableTrace,
            PreMigrationStepFail = model.PreMigrationStepFail,
            ParallelMigrationType = (int)model.ParallelMigrationType,
            RetryFailedItemsMode = model.RetryFailedItemsMode,
        };
    }

    public static BulkRestartMigrationItemsRequest ToGrpcModel (this BulkRestartMigrationItems model)
    {
        var result = new BulkRestartMigrationItemsRequest ()
        {
            MigrationId = ToGrpcString (model.MigrationProcessId),
            EnableTrace = model.EnableTrace,
            RetryFailedItemsMode = model.RetryFailedItemsMode,
        };
        // Items must be non-null; each item is mapped with ToGrpcModel(ItemToMigrate), so every
        // nested request carries its own MigrationId and flags next to the outer ones.
        model.Items.ForEach (x => result.Items.Add (ToGrpcModel (x)));
        return result;
    }

    /// <summary>
    /// Customer and project identities go out as text; IdItems is copied entry by entry, with a
    /// null list sending none and arriving as an empty list.
    /// </summary>
    public static ExportMigrationHistoryFromRedisToSqliteRequest ToGrpcModel (this ExportMigrationHistoryRequest model)
    {
        var result = new ExportMigrationHistoryFromRedisToSqliteRequest ()
        {
            CustomerId = ToGrpcString (model.CustomerId.ToString()),
            ImportDomain = ToGrpcString (model.ImportDomain),
            ProjectId = ToGrpcString (model.ProjectId.ToString()),
        };
        model.IdItems?.ForEach (s => result.IdItems.Add (s));
        return result;
    }

    /// <summary>
    /// Builds any of several tool request messages that share ApplicationName, ProjectId and
    /// UserContext by serializing an anonymous object to JSON with Newtonsoft and deserializing it
    /// into T. Matching is by property name, so T must expose those names; JSON properties T lacks
    /// are ignored and T properties the JSON lacks keep their defaults. The FromGrpcModel overloads
    /// for the clear-cache and clear-mappings requests read the same three fields back.
    /// </summary>
    public static T ToGrpcModel<T>(this DomainToolsRequest model) where T : class
    {
        return JsonConvert.DeserializeObject<T> (JsonConvert.SerializeObject (new
        {
            ApplicationName = ToGrpcString (model.ApplicationName),
            ProjectId = model.ProjectId.ToString(),

            UserContext = new Proto.Common.UserContext ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString(),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString(),
            },
        }));
    }

    /// <summary>
    /// ConnectionId is assigned directly and the identity fields are nested in UserContext,
    /// matching what the FromGrpcModel counterpart reads.
    /// </summary>
    public static Proto.Services.ClearConnectionDropboxTokensRequest ToGrpcModel (this Common.Models.ClearConnectionDropboxTokensRequest model)
    {
        return new ()
        {
            ConnectionId = model.ConnectionId,
            UserContext = new ()
            {
                CustomerId = model.CustomerId.ToString (),
                IpAddress = ToGrpcString (model.IpAddress),
                SessionId = model.SessionId.ToString (),
                UserAgent = ToGrpcString (model.UserAgent),
                UserId = model.UserId.ToString (),
            },
        };
    }

    /// <summary>
    /// Reverses the private ToGrpcModel(Paging). A null message gives a Paging with every field
    /// null, but a present message always gives numbers, so a page number that was null on the
    /// sending side comes back as 0. SortColumns is an empty list when the message has no sort
    /// columns and null only when the message itself is null.
    /// </summary>
    public static Paging FromGrpcModel (this ProtoPaging model)
    {
        return new ()
        {
            PageNumber = model?.PageNumber,
            PageSize = model?.PageSize,
            SortColumns = model?.SortColumn?.Select (FromGrpcModel).ToList (),
        };
    }

    /// <summary>
    /// Identity fields come from UserContext, which the ToGrpcModel counterpart always sets; a
    /// message without one fails with NullReferenceException.
    /// </summary>
    public static Common.Models.ClearConnectionDropboxTokensRequest FromGrpcModel (this Proto.Services.ClearConnectionDropboxTokensRequest model)
    {
        return new ()
        {
            ConnectionId = model.ConnectionId,
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// A generated message's repeated field is never null, so Items is always a list; TotalCount is
    /// taken as sent rather than recounted.
    /// </summary>
    public static ItemResultWrapper FromGrpcModel (this ResultsResponse model)
    {
        return new ()
        {
            TotalCount = model.TotalCount,
            Items = model.Results?.Select (FromGrpcModel).ToList (),
        };
    }

    /// <summary>
    /// Always builds Output with a Status and a Value, even when the sender had no Output, so the
    /// receiver cannot tell a missing Output from one with Success false and empty text.
    /// ContextParameters is rebuilt from JSON, and the literal null yields a null dictionary.
    /// </summary>
    public static StopPowerShellFunction FromGrpcModel (this StopPowerShellFunctionRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.CustomerId),
            UserId = FromGrpcModel (model.UserId),
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            ProjectId = FromGrpcModel (model.ProjectId),
            Id = model.Id,
            Context = FromGrpcModel (model.Context),
            ContextParameters = JsonConvert.DeserializeObject<Dictionary<string, object>> (model.ContexParametersJson),
            Output = new ()
            {
                Status = new ()
                {
                    Success = model.Status.Success,
                    Message = model.Status.Message,
                },
                Value = new ()
                {
                    Value = model.Output,
                },
            },
        };
    }

    /// <summary>
    /// Copies the five exception text fields unchanged; because the ToGrpcModel counterpart sends
    /// null parts as empty strings, they arrive empty rather than null.
    /// </summary>
    public static ErrorMessageEventArgs FromGrpcModel (this OnSecondaryMigrationServiceErrorRequest model)
    {
        return new ()
        {
            ExceptionMessage = model.ExceptionMessage,
            ExceptionStackTrace = model.ExceptionStackTrace,
            ExceptionType = model.ExceptionType,
            SerializedMessage = model.SerializedMessage,
            TypeMessage = model.TypeMessage,
        };
    }

    /// <summary>
    /// Id is copied as text; the identity strings are parsed with FromGrpcModel(string), which
    /// gives Guid.Empty for text that does not parse.
    /// </summary>
    public static Common.Models.PublishPollingMigrationReadinessScanRequest FromGrpcModel (
        this Proto.Services.PublishPollingMigrationReadinessScanRequest model)
    {
        return new ()
        {
            Id = model.Id,
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            CustomerId = FromGrpcModel (model.CustomerId),
            UserId = FromGrpcModel (model.UserId),
        };
    }

    public static Common.Models.PublishCompleteMigrationReadinessScanRequest FromGrpcModel (
        this Proto.Services.PublishCompleteMigrationReadinessScanRequest model)
    {
        return new()
        {
            Id = model.Id,
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            CustomerId = FromGrpcModel (model.CustomerId),
            UserId = FromGrpcModel (model.UserId),
        };
    }

    /// <summary>
    /// ReplacementVars is rebuilt as a list of string pairs in wire order, repeated keys included;
    /// it is never null because the repeated field always exists. A ConfigurationId that was null
    /// on the sender arrives as Guid.Empty.
    /// </summary>
    public static ExecutePowershellParametersDto FromGrpcModel (this RunPowerShellScriptRequest model)
    {
        return new ()
        {
            CheckUsersOnly = model.CheckUsersOnly,
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            IsImport = model.IsImport,
            Script = model.Script,
            Step = model.Step,
            ThrowException = model.ThrowException,
            ReplacementVars = model.ReplacementVars.Select (x => new KeyValuePair<string, string> (x.Key, x.Value)).ToList (),
        };
    }

    public static StartPowerShellFunction FromGrpcModel (this StartPowerShellFunctionRequest model)
    {
        var result = new StartPowerShellFunction()
        {
            CustomerId = FromGrpcModel (model.CustomerId),
            UserId = FromGrpcModel (model.UserId),
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            ProjectId = FromGrpcModel (model.ProjectId),
            Context = FromGrpcModel (model.Context),
            Id = model.Id,
            ContextParameters = JsonConvert.DeserializeObject<Dictionary<string, object>> (model.ContexParametersJson),
            PlatformConnectionId = model.PlatformConnectionId,
        };
        // Reads back the MinValue sentinel written by the sender. The sentinel lies outside the
        // range a Duration converts back from, so it is compared before converting. Only a real
        // value is assigned, so a missing timeout stays null on the model.
        var requestTimeout = model.Timeout;
        if (!requestTimeout.Equals (ToGrpcModel (TimeSpan.MinValue)))
        {
            result.Timeout = requestTimeout.ToTimeSpan();
        }
        return result;
    }

    /// <summary>
    /// LoadScripts and LoadModules come back as lists, empty when nothing was sent, because the
    /// repeated fields always exist. Parameters is rebuilt from JSON with the same Newtonsoft value
    /// types as ContextParameters.
    /// </summary>
    public static PowerShellFunctionContext FromGrpcModel (this RunPowerShellFunctionRequest model)
    {
        return new ()
        {
            Debug = model.Debug,
            Function = model.Function,
            Parameters = JsonConvert.DeserializeObject<Dictionary<string, object>> (model.ParametersJson),
            SetExecutionPolicyUnrestricted = model.SetExecutionPolicyUnrestricted,
            Step = model.Step,
            ThrowExceptions = model.ThrowExceptions,
            Verbose = model.Verbose,
            LoadScripts = model.LoadScripts?.Select (FromGrpcModel).ToList (),
            LoadModules = model.LoadModules?.Select (FromGrpcModel).ToList (),
        };
    }

    /// <summary>
    /// Reverses the UserContext nesting of the ToGrpcModel counterpart; the message must carry a
    /// UserContext.
    /// </summary>
    public static Common.Models.ImportMigrationItemsFromSourceRequest FromGrpcModel (this Proto.Services.ImportMigrationItemsFromSourceRequest model)
    {
        return new ()
        {
            Overwrite = model.Overwrite,
            ApplicationName = model.ApplicationName,
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// Rebuilds the shared BaseToolsRequest from the folder request; the identity fields come from
    /// UserContext and the configuration id is parsed from text.
    /// </summary>
    public static BaseToolsRequest FromGrpcModel (this GetImapFoldersRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName.ToString (),
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// This overload and the clear-cache overloads after it build the same DomainToolsRequest from
    /// messages with identical fields, reversing ToGrpcModel&lt;T&gt;(DomainToolsRequest); each
    /// message must carry a UserContext.
    /// </summary>
    public static DomainToolsRequest FromGrpcModel (this ClearGoogleVaultMappingsRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    public static DomainToolsRequest FromGrpcModel (this ClearGoogleDriveMappingsRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    public static DomainToolsRequest FromGrpcModel (this ClearCacheMicrosoftOfficeTokenRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }
    public static DomainToolsRequest FromGrpcModel (this ClearCacheGoogleTokenRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    public static DomainToolsRequest FromGrpcModel (this ClearCacheDropboxTokenRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    public static DomainToolsRequest FromGrpcModel (this ClearCacheBoxTokenRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// Returns the configuration id exactly as sent, without parsing it into a Guid as most
    /// identity fields here are; the cancel request below does the same.
    /// </summary>
    public static string FromGrpcModel (this CheckImportMigrationStateRequest model)
    {
        return model.ConfigurationId;
    }

    public static string FromGrpcModel (this CancelImportMigrationItemsRequest model)
    {
        return model.ConfigurationId;
    }

    /// <summary>
    /// Ids is copied into a new list, empty when none were sent; the identity comes from
    /// UserContext.
    /// </summary>
    public static ClearHistoryRequest FromGrpcModel (this ClearMigrationHistoryRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            Ids = model.Ids?.Select(ss=>ss).ToList(),
            ProjectId = FromGrpcModel (model.ProjectId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
        };
    }

    /// <summary>
    /// Always returns a non-null Value wrapping the received text, so a null output on the sending
    /// side arrives as an output holding an empty string.
    /// </summary>
    public static ActionResult<PowerShellReturnOutput> FromGrpcModel (this RunPowerShellFunctionResponse model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Status.Message,
                Success = model.Status.Success,
            },
            Value = new ()
            {
                Value = model.Value,
            },
        };
    }
    /// <summary>
    /// Reverses the numeric state cast of
    /// ToGrpcModel(ActionResult&lt;ImportMigrationItemsState&gt;).
    /// </summary>
    public static ActionResult<ImportMigrationItemsState> FromGrpcModel (this CheckImportMigrationStateResponse model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Status.Message,
                Success = model.Status.Success,
            },
            Value = (ImportMigrationItemsState)model.State,
        };
    }
    public static ActionResult<List<string>> FromGrpcModel (this GetImapFoldersResponse model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Status.Message,
                Success = model.Status.Success,
            },
            Value = model.Folders?.Select (s => s).ToList (),
        };
    }

    /// <summary>
    /// Value is always created, so the receiver never sees a null result object; the item list is
    /// empty when no items were sent. The delete-space reader below follows the same rule.
    /// </summary>
    public static ActionResult<DeleteMigrationHistoryResult> FromGrpcModel (this ClearMigrationHistoryResponse model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Status.Message,
                Success = model.Status.Success,
            },
            Value = new ()
            {
                DeletedHistoryItems = model.DeletedHistoryItems?.Select (FromGrpcModel).ToList (),
            },
        };
    }

    public static ActionResult<DeleteGoogleSpaceResult> FromGrpcModel (this DeleteGoogleSpaceResponse model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Status.Message,
                Success = model.Status.Success,
            },
            Value = new ()
            {
                DeletedSpaces = model.DeletedSpaces?.Select (FromGrpcModel).ToList (),
            },
        };
    }

    /// <summary>
    /// Value mirrors Success because the wire message has no separate value field; see
    /// ToGrpcModel(ActionResult&lt;bool&gt;).
    /// </summary>
    public static ActionResult<bool> FromGrpcModel (this ToolResponseStatus model)
    {
        return new ()
        {
            Status = new ()
            {
                Message = model.Message,
                Success = model.Success,
            },
            Value = model.Success,
        };
    }

    /// <summary>
    /// Only the project id is read; text that does not parse yields Guid.Empty.
    /// </summary>
    public static Guid FromGrpcModel (this ProjectScheduleSummarySendEmailRequest model)
    {
        return FromGrpcModel (model.ProjectId);
    }
    public static int FromGrpcModel (this ReloadEmailTemplateRequest model)
    {
        return model.Id;
    }

    /// <summary>
    /// Reverses ToGrpcModel(TestConnectionProgressRequest): identity from UserContext, TaskId as
    /// sent; the stop-request reader below has the same shape.
    /// </summary>
    public static TestConnectionProgressRequest FromGrpcModel (this GetProgressRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
            TaskId = model.TaskId,
        };
    }

    public static TestConnectionStopRequest FromGrpcModel (this StopTestRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
            TaskId = model.TaskId,
        };
    }

    /// <summary>
    /// TestType is cast back numerically and PlatformConnectionId is copied as sent.
    /// </summary>
    public static TestConnectionRequest FromGrpcModel (this StartTestRequest model)
    {
        return new ()
        {
            ApplicationName = model.ApplicationName,
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            CustomerId = FromGrpcModel (model.UserContext.CustomerId),
            EmailSendTestConnnection = model.EmailSendTestConnection,
            IpAddress = model.UserContext.IpAddress,
            SessionId = FromGrpcModel (model.UserContext.SessionId),
            TestType = (TestConnnectionType)model.TestType,
            UserAgent = model.UserContext.UserAgent,
            UserId = FromGrpcModel (model.UserContext.UserId),
            PlatformConnectionId = model.PlatformConnectionId,
        };
    }

    public static TestStartModel FromGrpcModel (this StartTestResponse model)
    {
        return new ()
        {
            TaskId = model.TaskId,
        };
    }

    /// <summary>
    /// Results always becomes a list, empty when the sender had a null list; the status text is
    /// read from the proto field Messgage by the private Status mapper.
    /// </summary>
    public static ConnectionTestResultModel FromGrpcModel (this GetProgressResponse model)
    {
        return new ()
        {
            Completed = model.Completed,
            Results = model.Results.Select (FromGrpcModel).ToList (),
            Status = FromGrpcModel (model.Status),
            TestConnectionType = (TestConnnectionType)model.TestConnectionType,
            TestNotFound = model.TestNotFound,
        };
    }

    public static DeleteArchivedProjectEvent FromGrpcModel (this DeleteArchivedProjectRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.CustomerId),
            ProjectId = FromGrpcModel (model.ProjectId),
            UserId = FromGrpcModel (model.UserId),
        };
    }

    public static DeleteConfigBatchEvent FromGrpcModel (this DeleteConfigBatchRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.CustomerId),
            ConfigurationId = FromGrpcModel (model.ConfigurationId),
            UserId = FromGrpcModel (model.UserId),
        };
    }

    public static OverallMigrationStateInfo FromGrpcModel (this PublishOverallStateChangedRequest model)
    {
        return new ()
        {
            MigrationId = model.MigrationId,
            State = (MigrationProcessState)model.State,
        };
    }

    public static NewNotificationInfo FromGrpcModel (this PublishNewNotificationRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.CustmerId),
            Level = (NotificationLevel)model.Level,
            UserId = FromGrpcModel (model.UserId),
        };
    }

    /// <summary>
    /// GeneratedOn comes back from Timestamp.ToDateTime as a Utc-kind DateTime and is never null,
    /// even when the sender had none.
    /// </summary>
    public static GenerateReportCompletedInfo FromGrpcModel (this PublishGenerateReportCompletedRequest model)
    {
        return new ()
        {
            ConfigurationId = FromGrpcModel (model.MigrationId),
            GeneratedOn = model.GeneratedOn.ToDateTime (),
            GenerateReportState = (GenerateReportState)model.State,
            MigrationItemId = model.MigrationItemId,
        };
    }

    /// <summary>
    /// SourceConnectionId comes back as the number sent, 0 when the sender had null.
    /// </summary>
    public static EnvironmentScanStateChangedInfo FromGrpcModel (this PublishEnvironmentScanStateChangedRequest model)
    {
        return new ()
        {
            ConfigurationId = FromGrpcModel (model.MigrationId),
            State = (EnvironmentScannerStatus)model.State,
            ProjectId = FromGrpcModel (model.ProjectId),
            SourceConnectionId = model.SourceConnectionId,
            DomainScanEnvironment = model.DomainScanEnvironment,
        };
    }

    public static ArchivedProjectDeletedInfo FromGrpcModel (this PublishArchivedProjectDeletedRequest model)
    {
        return new ()
        {
            ProjectId = FromGrpcModel (model.ProjectId),
        };
    }

    public static ExportRedisMigrationHistoryCompletedInfo FromGrpcModel (this PublishExportRedisMigrationHistoryCompletedRequest model)
    {
        return new ()
        {
            State = (ExportMigrationHistoryFromRedisToSqliteState)model.State,
        };
    }

    /// <summary>
    /// Timestamp.ToDateTime yields a Utc-kind value, so Timestamp on the event args is a UTC time.
    /// </summary>
    public static SecondaryMigrationServiceStoppedEventArgs FromGrpcModel (this SecondaryMigrationServiceStoppedEventRequest model)
    {
        return new ()
        {
            ServiceId = model.ServiceId,
            Timestamp = model.Timestamp.ToDateTime (),
        };
    }

    public static MigrationStoppedEventArgs FromGrpcModel (this PublishMigrationStoppedRequest model)
    {
        return new ()
        {
            ServiceId = model.ServiceId,
            MigrationId = model.MigrationId,
        };
    }

    /// <summary>
    /// ResultStatus is cast numerically; the id fields are copied as sent.
    /// </summary>
    public static StateChangedEventArgs FromGrpcModel (this PublishStateChangedRequest model)
    {
        return new ()
        {
            FailedOnStart = model.FailedOnStart,
            ItemId = model.ItemId,
            MigrationId = model.MigrationId,
            ResultStatus = (ResultStatus)model.ResultStatus,
            ServiceId = model.ServiceId,
        };
    }

    /// <summary>
    /// Both SlaveName and HostName are filled from the message's HostName. The State map becomes a
    /// dictionary of processing-item lists under the same keys; map keys are unique, so
    /// ToDictionary never meets a duplicate. PendingOperation is rebuilt from its list form by the
    /// private FromGrpcModel(RepeatedField), and a missing settings payload stays null.
    /// </summary>
    public static HeartbeatEventArgs FromGrpcModel (this PublishSecondaryMigrationServiceHeartbeatRequest model)
    {
        return new HeartbeatEventArgs ()
        {
            MaxUsers = model.MaxUsers,
            SessionId = FromGrpcModel (model.SessionId),
            SlaveName = model.HostName,
            State = model.State.ToDictionary (x => x.Key, x => x.Value.Items.Select (FromGrpcModel).ToList ()),
            Version = model.Version,
            Timestamp = model.Timestamp.ToDateTime (),
            IsPrimary = model.IsPrimary,
            HostName = model.HostName,
            WindowsDefenderInstalled = model.WindowsDefenderInstalled,
            WindowsUpdateDisabled = model.WindowsUpdateDisabled,
            PendingOperation = FromGrpcModel (model.PendingOperation),
            VmName = model.Vmname,
            SecondaryServiceSettingsDefaults = FromGrpcModel(model.SecondaryServiceSettingsDefaults),
        };
    }

    /// <summary>
    /// A null payload maps to null, so a heartbeat without settings defaults keeps
    /// SecondaryServiceSettingsDefaults null.
    /// </summary>
    public static Common.Models.SecondaryServiceSettingsDefaults FromGrpcModel (this SecondaryServiceSettingsDefaultsPayload model)
    {
        if (model == null) { return null; }
        return new MelveVia.Grpc.Common.Models.SecondaryServiceSettingsDefaults ()
        {
            MaxMigrationProcessesPerService = model.MaxMigrationProcessesPerService,
            ValidateSslCerts = model.ValidateSslCerts,
        };
    }

    /// <summary>
    /// Null maps to null; a message-typed field set to null stays unset on the wire, and the
    /// FromGrpcModel counterpart reads it back as null.
    /// </summary>
    public static MelveVia.Grpc.Proto.Services.SecondaryServiceSettingsDefaultsPayload ToGrpcModel (
        this MelveVia.Grpc.Common.Models.SecondaryServiceSettingsDefaults model)
    {
        if (model == null) { return null; }
        return new ()
        {
            MaxMigrationProcessesPerService = model.MaxMigrationProcessesPerService,
            ValidateSslCerts = model.ValidateSslCerts,
        };
    }

    /// <summary>
    /// Copies each setting directly; a null payload stays null.
    /// </summary>
    public static Common.Models.PrimaryServiceSettingsDefaults FromGrpcModel (this PrimaryServiceSettingsDefaultsPayload model)
    {
        if (model == null) { return null; }
        return new MelveVia.Grpc.Common.Models.PrimaryServiceSettingsDefaults ()
        {
            MaxMigrationProcessesPerService = model.MaxMigrationProcessesPerService,
            ValidateSslCerts = model.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = model.AllocateMigrationItemsBusyFirst,
            AutoUpgradeOutdatedSecondaryServices = model.AutoUpgradeOutdatedSecondaryServices,
            MaxConcurrentBatches = model.MaxConcurrentBatches,
            RedisLocation = model.RedisLocation,
            RunSecondaryService = model.RunSecondaryService,
        };
    }

    public static MelveVia.Grpc.Proto.Services.PrimaryServiceSettingsDefaultsPayload ToGrpcModel (
        this MelveVia.Grpc.Common.Models.PrimaryServiceSettingsDefaults model)
    {
        if (model == null) { return null; }
        // RedisLocation alone is guarded with ?? string.Empty because protobuf string setters
        // reject null; the FromGrpcModel counterpart then reads an empty string back, not null.
        return new ()
        {
            MaxMigrationProcessesPerService = model.MaxMigrationProcessesPerService,
            ValidateSslCerts = model.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = model.AllocateMigrationItemsBusyFirst,
            AutoUpgradeOutdatedSecondaryServices = model.AutoUpgradeOutdatedSecondaryServices,
            MaxConcurrentBatches = model.MaxConcurrentBatches,
            RedisLocation = model.RedisLocation ?? string.Empty,
            RunSecondaryService = model.RunSecondaryService,
        };
    }

    /// <summary>
    /// MigrationId holds the configuration id written by ToGrpcModel(StopOfficeCoExistence); the
    /// start reader below reads it the same way.
    /// </summary>
    public static StopOfficeCoExistence FromGrpcModel (this StopOfficeCoExistenceRequest model)
    {
        return new ()
        {
            ConfigurationId = FromGrpcModel (model.MigrationId),
            Id = model.Id,
        };
    }

    public static StartOfficeCoExistence FromGrpcModel (this StartOfficeCoExistenceRequest model)
    {
        return new ()
        {
            CleanupContacts = model.CleanupContacts,
            ConfigurationId = FromGrpcModel (model.MigrationId),
            CustomerId = FromGrpcModel (model.CustomerId),
            Id = model.Id,
            ProjectId = FromGrpcModel (model.ProjectId),
            UserId = FromGrpcModel (model.UserId),
        };
    }

    /// <summary>
    /// The configuration id is read from MigrationId, matching the ToGrpcModel counterpart.
    /// </summary>
    public static Common.Models.MigrationReadinessScanRequest FromGrpcModel (this Proto.Services.MigrationReadinessScanRequest model)
    {
        return new ()
        {
            Id = model.Id,
            UserId = FromGrpcModel (model.UserId),
            ConfigurationId = FromGrpcModel (model.MigrationId),
            CustomerId = FromGrpcModel (model.CustomerId),
        };
    }
    /// <summary>
    /// Rebuilds Options from the flat fields, reversing ToGrpcModel(EnvironmentScanRequest);
    /// UseScaDataForEstimate feeds UseScanDataForEstimate. The four dates come back as Utc-kind
    /// values and EntityTypesToScan is always a list.
    /// </summary>
    public static Common.Models.EnvironmentScanRequest FromGrpcModel (this Proto.Services.EnvironmentScanRequest model)
    {
        return new ()
        {
            ConfigurationId = FromGrpcModel (model.MigrationId),
            CustomerId = FromGrpcModel (model.CustomerId),
            UserId = FromGrpcModel (model.UserId),
            ExportDomainName = model.ExportDomainName,
            Options = new ()
            {
                ScanType = (EnvironmentScanType)model.ScanType,
                MaxThreads = model.MaxThreads,
                ScanSourceOption = (ScanSourceOption)model.ScanSourceOption,
                UseScanDataForEstimate = model.UseScaDataForEstimate,
                ReportOnFilePermissions = model.ReportOnFilePermissions,
                ReportType = (EnvironmentScanReportType)model.ReportType,
                IsTrial = model.IsTrial,
                RetryFailedUsers = model.RetryFailedUsers,
                DomainLevelScan = model.DomainLevelScan,
                ImportMigrationItems = model.ImportMigrationItems,
                EmailFromDateTime = model.EmailFromDateTime.ToDateTime (),
                EmailToDateTime = model.EmailToDateTime.ToDateTime (),
                FilesFromDateTime = model.FilesFromDateTime.ToDateTime (),
                FilesToDateTime = model.FilesToDateTime.ToDateTime (),
                EntityTypesToScan = model.EntityTypesToScan.Select (x => x).ToList (),
            },
        };
    }
    /// <summary>
    /// IdItems is always a list, empty when none were sent.
    /// </summary>
    public static ExportMigrationHistoryRequest FromGrpcModel (this ExportMigrationHistoryFromRedisToSqliteRequest model)
    {
        return new ()
        {
            CustomerId = FromGrpcModel (model.CustomerId),
            ImportDomain = model.ImportDomain,
            ProjectId = FromGrpcModel (model.ProjectId),
            IdItems = model.IdItems.Select (x => x).ToList (),
        };
    }

    /// <summary>
    /// Each item goes back through FromGrpcModel(ItemToMigrateRequest), and MigrationId returns to
    /// MigrationProcessId.
    /// </summary>
    public static BulkRestartMigrationItems FromGrpcModel (this BulkRestartMigrationItemsRequest model)
    {
        return new ()
        {
            EnableTrace = model.EnableTrace,
            Items = model.Items.Select (FromGrpcModel).ToList (),
            MigrationProcessId = model.MigrationId,
            RetryFailedItemsMode = model.RetryFailedItemsMode,
        };
    }

    public static ItemToMigrate FromGrpcModel (this ItemToMigrateRequest model)
    {
        return new ()
        {
            EnableTrace = model.EnableTrace,
            Id = model.Id,
            MigrationProcessId = model.MigrationId,
            PreMigrationStepFail = model.PreMigrationStepFail,
            ParallelMigrationType = (ParallelMigrationType)model.ParallelMigrationType,
            RetryFailedItemsMode = model.RetryFailedItemsMode,
        };
    }

    public static EnvironmentMigrationScanStatusModel FromGrpcModel (this EnvironmentMigrationScanStatusResponse model)
    {
        return new ()
        {
            ConfigurationId = FromGrpcModel (model.MigrationId),
            Status = (EnvironmentScannerStatus)model.Status,
        };
    }

    /// <summary>
    /// Reduces the status to a bool: true only for Status.Success, false for every other enum
    /// value, undefined numbers included.
    /// </summary>
    public static bool FromGrpcModel (this ResponseStatus model)
    {
        return model.Status == MelveVia.Grpc.Proto.Enums.Status.Success;
    }

    /// <summary>
    /// Maps the servers in wire order through the private ActiveSecondaryServerData mapper into a
    /// new list.
    /// </summary>
    public static List<ActiveSecondaryServiceData> FromGrpcModel (this ActiveSecondaryServersDataResponse model)
    {
        var result = new List<ActiveSecondaryServiceData> ();
        foreach (var x in model.Servers)
        {
            result.Add (FromGrpcModel (x));
        }
        return result;
    }

    /// <summary>
    /// Map keys are unique, so ToDictionary cannot meet a duplicate key; each state is cast
    /// numerically.
    /// </summary>
    public static Dictionary<string, MigrationProcessState> FromGrpcModel (this RunningMigrationsResponse model)
    {
        return model.Migrations.ToDictionary (x => x.Key, x => (MigrationProcessState)x.Value);
    }

    /// <summary>
    /// The three times come back from Timestamp.ToDateTime as Utc-kind values.
    /// </summary>
    public static MigrationStateInfo FromGrpcModel (this MigrationStateInfoResponse model)
    {
        return new ()
        {
            CompletedTime = model.CompletedTime.ToDateTime (),
            ConfigurationName = model.ConfigurationName,
            CustomerId = FromGrpcModel (model.CustomerId),
            Destination = model.Destination,
            InProgressNotificationId = model.InProgressNotificationId,
            LastDatetimeActivityUtc = model.LastDatetimeActivityUtc.ToDateTime (),
            Message = model.Message,
            Source = model.Source,
            StartTime = model.StartTime.ToDateTime (),
            State = (MigrationProcessState)model.State,
            StopReason = (StopReason)model.StopReason,
        };
    }

    /// <summary>
    /// Parses identity text with Guid.TryParse and ignores the success flag, so text that is null
    /// or not a GUID yields Guid.Empty instead of throwing; for example "abc" gives Guid.Empty.
    /// Many FromGrpcModel overloads here rely on this for customer, user, project, session and
    /// configuration ids.
    /// </summary>
    public static Guid FromGrpcModel (this string model)
    {
        Guid.TryParse (model, out Guid result);
        return result;
    }

    /// <summary>
    /// LicenseType and Status are cast numerically from the proto enums, reversing the private
    /// ToGrpcModel(VolumeCapState).
    /// </summary>
    public static Common.Models.VolumeCapState FromGrpcModel (this MelveVia.Grpc.Proto.Services.VolumeCapState model)
    {
        return new ()
        {
            Capped = model.Capped,
            CapSize = model.CapSize,
            LicenseType = (LicenseType)model.LicenseType,
            SizeDocuments = model.SizeDocuments,
            Status = (VolumeCapStatus)model.Status,
            UsedPercentage = model.UsedPercentage,
        };
    }

    public static Common.Models.MigrationStateInfoExtended FromGrpcModel (this MigrationStateInfoExtendedResponse model)
    {
        return new Common.Models.MigrationStateInfoExtended ()
        {
            MigrationStateInfo = FromGrpcModel (model.MigrationStateInfo),
            VolumeCapState = FromGrpcModel (model.VolumeCapState),
        };
    }

    /// <summary>
    /// A null paging gives an empty ProtoPaging rather than null, and a null page number or size
    /// becomes 0; for example PageNumber 3 with PageSize null is sent as 3 and 0.
    /// </summary>
    private static ProtoPaging ToGrpcModel (
        this Paging paging)
    {
        var result = new ProtoPaging ();
        if (paging != null)
        {
            result.PageNumber = paging.PageNumber ?? default (int);
            result.PageSize = paging.PageSize ?? default (int);
            // A null SortColumns makes the lifted comparison false, so no sort columns are added
            // in that case or for an empty list.
            if (paging.SortColumns?.Count > 0)
            {
                paging.SortColumns.ForEach (s => result.SortColumn.Add (ToGrpcModel (s)));
            }
        }
        return result;
    }

    /// <summary>
    /// Host becomes MachineName. PendingOperation is cast numerically here, unlike the heartbeat,
    /// where it travels as a list of separate values.
    /// </summary>
    private static ActiveSecondaryServiceData FromGrpcModel (this ActiveSecondaryServerData model)
    {
        return new ()
        {
            MachineName = model.Host,
            Status = (SecondaryServiceStatus)model.Status,
            RunningMigrationsCount = model.RunningMigrationsCount,
            ActiveProcessWorkers = model.ActiveProcessWorkers,
            Version = model.Version,
            LastMigrationStartTimeUtc = model.LastMigrationStartTimeUtc.ToDateTime (),
            StartTime = model.StartTime.ToDateTime (),
            PendingOperation = (PendingOperation)model.PendingOperation,
        };
    }

    /// <summary>
    /// Used for the items inside each processing list; StartTimeUtc comes back with Utc kind.
    /// </summary>
    private static Common.Models.SecondaryServiceProcessingItem FromGrpcModel (this Proto.Services.SecondaryServiceProcessingItem model)
    {
        return new ()
        {
            Id = model.Id,
            ActiveProcessWorkers = model.ActiveProcessWorkers,
            StartTimeUtc = model.StartTimeUtc.ToDateTime (),
        };
    }

    /// <summary>
    /// Reads the message from the proto field Messgage, the field the private ToGrpcModel(Status)
    /// writes.
    /// </summary>
    private static Status FromGrpcModel (this Proto.Services.TestStatus model)
    {
        return new ()
        {
            Message = model.Messgage,
            Success = model.Success,
        };
    }

    /// <summary>
    /// A null extra-information message stays null, so a test result without extra details keeps
    /// ExtraInformation null.
    /// </summary>
    private static Common.Models.TestConnection.TestExtraInformationModel FromGrpcModel (this MelveVia.Grpc.Proto.Services.TestExtraInformationModel model)
    {
        if (model == null) { return null; }
        return new ()
        {
            AppPasswordSet = model.AppPasswordSet,
            Domain = model.Domain,
            InformationType = (InformationType)model.InformationType,
            MfaEnabled = model.MfaEnabled,
        };
    }

    private static Common.Models.TestConnection.TestResultModel FromGrpcModel (this MelveVia.Grpc.Proto.Services.TestResultModel model)
    {
        return new ()
        {
            ExtraInformation = FromGrpcModel (model.ExtraInformation),
            Id = model.Id,
            Message = model.Message,
            Name = model.Name,
            Status = (TestConnectionStatus)model.Status,
        };
    }

    private static DeleteMigrationHistoryItemResult FromGrpcModel (this ClearMigrationHistoryItemResult model)
    {
        return new ()
        {
            ExceptionMessage = model.ExceptionMessage,
            ItemId = model.ItemId,
            Success = model.Success,
        };
    }

    private static Common.Models.DeleteGoogleSpaceItemResult FromGrpcModel (this Proto.Services.DeleteGoogleSpaceItemResult model)
    {
        return new ()
        {
            ExceptionMessage = model.ExceptionMessage,
            ItemId = model.ItemId,
            Success = model.Success,
        };
    }

    /// <summary>
    /// Type is cast numerically from the proto ScriptType.
    /// </summary>
    private static Common.Models.ScriptReference FromGrpcModel (this MelveVia.Grpc.Proto.Services.ScriptReference model)
    {
        return new ()
        {
            Script = model.Script,
            Type = (ScriptType)model.Type,
        };
    }

    /// <summary>
    /// Copies the result fields as sent; the strings arrive non-null because the private
    /// ToGrpcModel(ItemResultModel) sends null text as empty.
    /// </summary>
    private static ItemResultModel FromGrpcModel (this ResultsItem model)
    {
        return new ()
        {
            Code = model.Code,
            DetailedType = model.DetailedType,
            Details = model.Details,
            Id = model.Id,
            Operation = model.Operation,
            Reason = model.Reason,
            UserId = model.UserId,
        };
    }

    /// <summary>
    /// The proto sort direction is an int and is cast to the model's SortDirection enum;
    /// ToGrpcModel(SortColumn) sends it as an int the same way.
    /// </summary>
    private static SortColumn FromGrpcModel (this ProtoSortColumn model)
    {
        return new ()
        {
            ColumnName = model.ColumnName,
            SortDirection = (MelveVia.Grpc.Common.Models.Enums.SortDirection)model.SortDirection,
        };
    }

    private static MelveVia.Grpc.Proto.Services.VolumeCapState ToGrpcModel (this Common.Models.VolumeCapState model)
    {
        return new ()
        {
            Capped = model.Capped,
            CapSize = model.CapSize,
            LicenseType = (MelveVia.Grpc.Proto.Enums.LicenceType)model.LicenseType,
            SizeDocuments = model.SizeDocuments,
            Status = (MelveVia.Grpc.Proto.Enums.VolumeCapStatus)model.Status,
            UsedPercentage = model.UsedPercentage,
        };
    }

    /// <summary>
    /// Used by the start-function mappers, both for the timeout itself and for the
    /// TimeSpan.MinValue sentinel the reader compares against.
    /// </summary>
    private static Duration ToGrpcModel (this TimeSpan duration)
    {
        return Duration.FromTimeSpan (duration);
    }

    /// <summary>
    /// Both times go through ToGrpcModel(DateTime), so each must be of Utc kind or
    /// DateTime.MinValue; PendingOperation is cast numerically rather than expanded into a list.
    /// </summary>
    private static ActiveSecondaryServerData ToGrpcModel (this ActiveSecondaryServiceData model)
    {
        return new ()
        {
            LastMigrationStartTimeUtc = ToGrpcModel (model.LastMigrationStartTimeUtc),
            Host = ToGrpcString (model.MachineName),
            RunningMigrationsCount = model.RunningMigrationsCount,
            ActiveProcessWorkers = model.ActiveProcessWorkers,
            StartTime = ToGrpcModel (model.StartTime),
            Status = (MelveVia.Grpc.Proto.Enums.SecondaryServerStatus)model.Status,
            Version = ToGrpcString (model.Version),
            PendingOperation = (MelveVia.Grpc.Proto.Enums.PendingOperation)model.PendingOperation,
        };
    }

    private static Proto.Services.TestStatus ToGrpcModel (this Status model)
    {
        return new ()
        {
            Messgage = ToGrpcString (model.Message),
            Success = model.Success,
        };
    }

    /// <summary>
    /// Null stays null, and the receiver maps the unset field back to null.
    /// </summary>
    private static MelveVia.Grpc.Proto.Services.TestExtraInformationModel ToGrpcModel (this Common.Models.TestConnection.TestExtraInformationModel model)
    {
        if (model == null) { return null; }
        return new ()
        {
            AppPasswordSet = model.AppPasswordSet,
            Domain = ToGrpcString (model.Domain),
            InformationType = (MelveVia.Grpc.Proto.Enums.InformationType)model.InformationType,
            MfaEnabled = model.MfaEnabled,
        };
    }

    /// <summary>
    /// Generated protobuf string setters throw ArgumentNullException on null, so nullable strings
    /// bound for the wire go through here; null becomes an empty string and any other value is
    /// returned unchanged.
    /// </summary>
    public static string ToGrpcString (this string model)
    {
        return model ?? string.Empty;
    }

    public static Proto.Services.EnableCentralLoggingRequest ToGrpcModel(this EnableCentralisedLoggingRequest model)
    {
        return new()
        {
            CustomerId = ToGrpcString(model.CustomerId.ToString()),
            Enabled = model.Enabled
        };
    }

    /// <summary>
    /// CustomerId is parsed with the Guid constructor, which throws FormatException on text that is
    /// not a GUID, unlike FromGrpcModel(string), which returns Guid.Empty.
    /// </summary>
    public static EnableCentralisedLoggingRequest FromGrpcModel(this Proto.Services.EnableCentralLoggingRequest model)
    {
        return new()
        {
            CustomerId = new Guid (model.CustomerId),
            Enabled = model.Enabled
        };
    }

    /// <summary>
    /// A received protobuf string is never null, so ToGrpcString here returns the URL as sent.
    /// </summary>
    public static EnableCentralisedLoggingResponse FromGrpcModel(this Proto.Services.EnableCentralLoggingResponse model)
    {
        return new()
        {
            CloudLoggingUrl = ToGrpcString(model.CloudLoggingUrl),
        };
    }

    public static Proto.Services.EnableCentralLoggingResponse ToGrpcModel (this EnableCentralisedLoggingResponse model)
    {
        return new()
        {
            CloudLoggingUrl = ToGrpcString (model.CloudLoggingUrl),
        };
    }

    /// <summary>
    /// The lookup key, path and name are copied as sent; the ToGrpcModel counterpart below sends
    /// null values as empty strings, so they arrive empty rather than null.
    /// </summary>
    public static Common.Models.UploadLargeFileRequest FromGrpcModel (this Proto.Services.UploadLargeFileRequest model)
    {
        return new ()
        {
            LookUpKey = model.LookUpKey,
            FilePath = model.FilePath,
            FileName = model.FileName,
            DeleteFileAfterUpload = model.DeleteFileAfterUpload
        };
    }

    public static Proto.Services.UploadLargeFileRequest ToGrpcModel (this Common.Models.UploadLargeFileRequest model)
    {
        return new ()
        {
            LookUpKey = ToGrpcString (model.LookUpKey),
            FilePath = ToGrpcString (model.FilePath),
            FileName = ToGrpcString (model.FileName),
            DeleteFileAfterUpload = model.DeleteFileAfterUpload
        };
    }

    /// <summary>
    /// Id goes out as text and comes back through FromGrpcModel(string); State crosses by numeric
    /// cast in both directions.
    /// </summary>
    public static Proto.Services.UploadLargeFileStatusResponse ToGrpcModel (this UploadLargeFileStatus model)
    {
        return new ()
        {
            Id = model.Id.ToString (),
            SignedUrl = ToGrpcString(model.SignedUrl),
            State = (MelveVia.Grpc.Proto.Enums.LargeFileUploadState)model.State,
            FileName = ToGrpcString(model.FileName),
        };
    }

    public static UploadLargeFileStatus FromGrpcModel (this Proto.Services.UploadLargeFileStatusResponse model)
    {
        return new ()
        {
            Id = FromGrpcModel(model.Id),
            SignedUrl = model.SignedUrl,
            State = (LargeFileUploadState)model.State,
            FileName = model.FileName,
        };
    }

    /// <summary>
    /// Rebuilds the per-key processing lists inline instead of through the private processing-item
    /// mapper; the start times come back with Utc kind.
    /// </summary>
    public static SecondaryServiceStateResult FromGrpcModel(this GetSecondaryServiceStateResponse model)
    {
        return new()
        {
            State = model.State.ToDictionary (x => x.Key, x => x.Value.Items.Select (item => new Common.Models.SecondaryServiceProcessingItem
            {
                Id = item.Id,
                ActiveProcessWorkers = item.ActiveProcessWorkers,
                StartTimeUtc = item.StartTimeUtc.ToDateTime ()
            }).ToList()),
            IsPrimary = model.IsPrimary
        };
    }

    /// <summary>
    /// Builds one SecondaryServiceProcessingItemsList per dictionary entry and adds it under the
    /// same key; the keys come from a dictionary, so the map never meets a duplicate. Each entry's
    /// list must be non-null.
    /// </summary>
    public static GetSecondaryServiceStateResponse ToGrpcModel(this SecondaryServiceStateResult model)
    {
        var response = new GetSecondaryServiceStateResponse
        {
            IsPrimary = model.IsPrimary
        };

        foreach (var item in model.State)
        {
            var processItemsList = new SecondaryServiceProcessingItemsList();
            // The lambda parameter item shadows the loop variable, so inside it item is the
            // processing item, not the key/value pair. StartTimeUtc is converted with
            // ToUniversalTime first, so Local and Unspecified values are accepted here, with
            // Unspecified treated as local time; the shared ToGrpcModel(DateTime) does no such
            // conversion.
            item.Value.ForEach(item => processItemsList.Items.Add(new Proto.Services.SecondaryServiceProcessingItem
            {
                Id = item.Id,
                ActiveProcessWorkers = item.ActiveProcessWorkers,
                StartTimeUtc = Timestamp.FromDateTime (item.StartTimeUtc.ToUniversalTime ())
            }));
            response.State.Add(item.Key, processItemsList);
        }

        return response;
    }

    /// <summary>
    /// Text fields go through ToGrpcString; Code and Operation are assigned as they are.
    /// </summary>
    private static ResultsItem ToGrpcModel (this ItemResultModel model)
    {
        return new ()
        {
            Code = model.Code,
            DetailedType = ToGrpcString (model.DetailedType),
            Details = ToGrpcString (model.Details),
            Id = ToGrpcString (model.Id),
            Operation = model.Operation,
            Reason = ToGrpcString (model.Reason),
            UserId = ToGrpcString (model.UserId),
        };
    }

    /// <summary>
    /// SortDirection is sent as its int value to match the int proto field.
    /// </summary>
    private static ProtoSortColumn ToGrpcModel (this SortColumn model)
    {
        return new ()
        {
            ColumnName = ToGrpcString (model.ColumnName),
            SortDirection = (int)model.SortDirection
        };
    }

    private static Proto.Services.ScriptReference ToGrpcModel (this MelveVia.Grpc.Common.Models.ScriptReference model)
    {
        return new ()
        {
            Script = ToGrpcString (model.Script),
            Type = (MelveVia.Grpc.Proto.Enums.ScriptType)model.Type,
        };
    }

    /// <summary>
    /// ExtraInformation goes through the private mapper that keeps null as null; Id is assigned
    /// directly.
    /// </summary>
    private static Proto.Services.TestResultModel ToGrpcModel (this MelveVia.Grpc.Common.Models.TestConnection.TestResultModel model)
    {
        return new ()
        {
            ExtraInformation = ToGrpcModel (model.ExtraInformation),
            Id = model.Id,
            Message = ToGrpcString (model.Message),
            Name = ToGrpcString (model.Name),
            Status = (MelveVia.Grpc.Proto.Enums.TestConnectionStatus)model.Status,
        };
    }

    private static ClearMigrationHistoryItemResult ToGrpcModel (this DeleteMigrationHistoryItemResult model)
    {
        return new ()
        {
            ExceptionMessage = ToGrpcString (model.ExceptionMessage),
            ItemId = ToGrpcString (model.ItemId),
            Success = model.Success,
        };
    }

    private static Proto.Services.DeleteGoogleSpaceItemResult ToGrpcModel (this Common.Models.DeleteGoogleSpaceItemResult model)
    {
        return new ()
        {
            ExceptionMessage = ToGrpcString (model.ExceptionMessage),
            ItemId = ToGrpcString (model.ItemId),
            Success = model.Success,
        };
    }

    /// <summary>
    /// Rebuilds the flags from the list form by OR-ing each recognised value onto a zero value.
    /// None is never OR-ed, so a list holding only None gives zero. As when sending, the separate
    /// history and logs values are checked only when the combined ProcessingHistoryAndLogs is
    /// absent; for example [UnmoveableMigration, ProcessingMigrationLogs] gives UnmoveableMigration
    /// | ProcessingMigrationLogs.
    /// </summary>
    private static PendingOperation FromGrpcModel (this RepeatedField<MelveVia.Grpc.Proto.Enums.PendingOperation> model)
    {
        var result = new PendingOperation ();
        if (model.Contains (MelveVia.Grpc.Proto.Enums.PendingOperation.UnmoveableMigration))
        {
            result |= PendingOperation.UnmoveableMigration;
        }
        if (model.Contains (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingHistoryAndLogs))
        {
            result |= PendingOperation.ProcessingHistoryAndLogs;
        }
        else
        {
            if (model.Contains (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingMigrationHistory))
            {
                result |= PendingOperation.ProcessingMigrationHistory;
            }
            if (model.Contains (MelveVia.Grpc.Proto.Enums.PendingOperation.ProcessingMigrationLogs))
            {
                result |= PendingOperation.ProcessingMigrationLogs;
            }
        }
        return result;
    }

    public static GetLatestEventLogEntriesResponse ToGrpcModel (
        this EventLogsPage model)
    {
        var response = new GetLatestEventLogEntriesResponse ();
        // A null NextPageToken is sent as an empty string; Events must be non-null and each entry
        // is mapped in order.
        response.NextPageToken = model.NextPageToken ?? string.Empty;
        model.Events.ForEach (entry => response.Items.Add (ToGrpcModel (entry)));
        return response;
    }

    /// <summary>
    /// DateTime goes through ToGrpcModel(DateTime), so it must be of Utc kind or DateTime.MinValue;
    /// Message is assigned directly.
    /// </summary>
    public static Proto.Services.EventLogEntry ToGrpcModel (this Common.Models.EventLogEntry model)
    {
        return new Proto.Services.EventLogEntry
        {
            DateTime = ToGrpcModel (model.DateTime),
            Level = (MelveVia.Grpc.Proto.Enums.EventLogLevel)model.Level,
            Message = model.Message
        };
    }

    /// <summary>
    /// NextPageToken comes back as sent, so a token that was null on the sender arrives as an empty
    /// string.
    /// </summary>
    public static EventLogsPage FromGrpcModel (this GetLatestEventLogEntriesResponse model)
    {
        return new ()
        {
            Events = model.Items.Select (entry => FromGrpcModel (entry)).ToList (),
            NextPageToken = model.NextPageToken
        };
    }

    /// <summary>
    /// Level is cast numerically and the time comes back with Utc kind.
    /// </summary>
    public static MelveVia.Grpc.Common.Models.EventLogEntry FromGrpcModel (this Proto.Services.EventLogEntry model)
    {
        return new ()
        {
            DateTime = model.DateTime.ToDateTime (),
            Level = (EventLogLevel)model.Level,
            Message = model.Message
        };
    }
}
