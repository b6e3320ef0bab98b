/*
 * Serves the tools gRPC API by converting each protobuf request to a domain request with
 * FromGrpcModel, calling the matching IToolsService method, and converting any result back with
 * ToGrpcModel. Each public override checks its arguments and then hands three things to the one
 * shared GrpcServiceExecuter: a private Do worker or lambda, the request, and a key string. The
 * awaited result of that call becomes the RPC reply. Where the domain call returns nothing, the
 * worker answers with a new Ok ResponseStatus once the call returns. Every worker calls
 * IToolsService synchronously and wraps its result in an already completed ValueTask.
 */
using System;
using System.Runtime;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Grpc.Core;
using AsyncUnaryCall = MelveVia.Grpc.Proto.Services.ToolsService.ToolsServiceBase;
using MelveVia.Grpc.Proto.Common;

namespace MelveVia.Grpc.Services.Services
{
    /// <summary>
    /// RPCs that are not overridden here keep the behaviour of the generated ToolsService base,
    /// which this class reaches through the AsyncUnaryCall alias.
    /// </summary>
    public class ToolsServiceImplementation : AsyncUnaryCall
    {
        /// <summary>
        /// Every worker delegates to this injected domain service. The constructor rejects null, so
        /// no worker checks it again.
        /// </summary>
        private readonly IToolsService _toolsService;
        /// <summary>
        /// One executor per service object, shared by every RPC in this class. Its constructor
        /// arguments are passed through as written.
        /// </summary>
        private GrpcServiceExecuter _grpcExecutor = new GrpcServiceExecuter(false, 60 * 60, 5);
        public ToolsServiceImplementation(IToolsService toolsService)
        {
            // Throwing here makes a missing dependency fail when the service is constructed, not
            // on its first RPC.
            _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        }

        /// <summary>
        /// Every override fetches the executor through this accessor instead of reading the field
        /// directly, so a value assigned through the overload below is used by later calls.
        /// </summary>
        private GrpcServiceExecuter Grpcexecuter()
        {
            return _grpcExecutor;
        }

        private void Grpcexecuter(GrpcServiceExecuter value)
        {
            _grpcExecutor = value;
        } 
        /// <summary>
        /// Ensure.That throws ArgumentNullException before the executor is reached, so a null
        /// argument never gets to the worker or IToolsService.
        /// </summary>
        public override async Task<ResponseStatus> DeleteArchivedProject(DeleteArchivedProjectRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // The key is the fixed prefix from GetExecutionKey followed by a cached name for this
            // operation. Execute receives it together with the worker and the request.
            return await Grpcexecuter().Execute(DoDeleteArchivedProject, request, GetExecutionKey(StringCache.gi(-1159027645)));
        }

        public override async Task<ResponseStatus> DeleteConfigBatch(DeleteConfigBatchRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoDeleteConfigBatch, request, GetExecutionKey(StringCache.gi(-1159027609)));
        }

        /// <summary>
        /// The whole reply, status included, comes from converting the domain ClearHistory result;
        /// this method adds nothing to it.
        /// </summary>
        public override async Task<ClearMigrationHistoryResponse> ClearMigrationHistory(ClearMigrationHistoryRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearMigrationHistory, request, GetExecutionKey(StringCache.gi(-1159027617)));
        }

        /// <summary>
        /// Reads the import state without starting anything; its reply shape is the same one that
        /// ImportMigrationItemsFromSource returns.
        /// </summary>
        public override async Task<CheckImportMigrationStateResponse> CheckImportMigrationState(CheckImportMigrationStateRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoCheckImportMigrationState, request, GetExecutionKey(StringCache.gi(-1159027336)));
        }

        /// <summary>
        /// Only the request is null-checked here, not the context. The reply carries the
        /// customer's logging URL that IToolsService gives; its status is Ok whenever the call
        /// returns.
        /// </summary>
        public override async Task<EnableCentralLoggingResponse> EnableCentralisedLogging(EnableCentralLoggingRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            // The worker is an inline lambda rather than a Do method. It closes over _toolsService
            // and receives the request back from Execute as requestEnable.
            return await Grpcexecuter().Execute(requestEnable =>
            {
                var response = _toolsService.EnableCentralisedLogging(requestEnable.FromGrpcModel()).ToGrpcModel();
                // This runs after ToGrpcModel, so it replaces any status the conversion set, and
                // the reply reports Ok whatever the domain result held.
                response.ResponseStatus = new ResponseStatus() { Status = Proto.Enums.Status.Ok };
                // The ValueTask is already complete because the domain call above ran
                // synchronously.
                return new ValueTask<EnableCentralLoggingResponse>(response);
            }, request, GetExecutionKey(StringCache.gi(-1159027788)));
        }

        /// <summary>
        /// The token-clearing RPCs that follow all reply with ToolResponseStatus built from the
        /// domain result, not with a fixed Ok status.
        /// </summary>
        public override async Task<ToolResponseStatus> ClearCacheBoxToken(ClearCacheBoxTokenRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearCacheBoxToken, request, GetExecutionKey(StringCache.gi(-1159027560)));
        }

        public override async Task<ToolResponseStatus> ClearCacheDropboxToken(ClearCacheDropboxTokenRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearCacheDropboxToken, request, GetExecutionKey(StringCache.gi(-1159027560)));
        }

        public override async Task<ToolResponseStatus> ClearCacheGoogleToken(ClearCacheGoogleTokenRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearCacheGoogleToken, request, GetExecutionKey(StringCache.gi(-1159027583)));
        }

        public override async Task<ToolResponseStatus> ClearCacheMicrosoftOfficeToken(ClearCacheMicrosoftOfficeTokenRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearCacheMicrosoftOfficeToken, request, GetExecutionKey(StringCache.gi(-1159027547)));
        }

        public override async Task<ToolResponseStatus> ClearGoogleDriveMappings(ClearGoogleDriveMappingsRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearGoogleDriveMappings, request, GetExecutionKey(StringCache.gi(-1159027683)));
        }

        public override async Task<ToolResponseStatus> ClearGoogleVaultMappings(ClearGoogleVaultMappingsRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoClearGoogleVaultMappings, request, GetExecutionKey(StringCache.gi(-1159027652)));
        }

        /// <summary>
        /// Although the request is declared nullable, EnsureArg rejects null at runtime, so
        /// DoGetImapFolders is only reached with a real request.
        /// </summary>
        public override async Task<GetImapFoldersResponse?> GetImapFolders(GetImapFoldersRequest? request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoGetImapFolders, request, GetExecutionKey(StringCache.gi(-1159027753)));
        }

        /// <summary>
        /// Starts an import but replies with CheckImportMigrationStateResponse, the same type as
        /// the state check, so both RPCs share one reply shape.
        /// </summary>
        public override async Task<CheckImportMigrationStateResponse> ImportMigrationItemsFromSource(ImportMigrationItemsFromSourceRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoRunImportMigrationItemsFromSource, request, GetExecutionKey(StringCache.gi(-1159027776)));
        }

        /// <summary>
        /// StartPowerShellFunction, RunPowerShellFunction and RunPowerShellScript all reply with
        /// RunPowerShellFunctionResponse. Each one reaches a different IToolsService method through
        /// its own worker.
        /// </summary>
        public override async Task<RunPowerShellFunctionResponse> StartPowerShellFunction(StartPowerShellFunctionRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoStartPowerShellFunction, request, GetExecutionKey(StringCache.gi(-1159027929)));
        }

        public override async Task<RunPowerShellFunctionResponse> RunPowerShellFunction(RunPowerShellFunctionRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoRunPowerShellFunction, request, GetExecutionKey(StringCache.gi(-1159027939)));
        }

        public override async Task<RunPowerShellFunctionResponse> RunPowerShellScript(RunPowerShellScriptRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // The worker named DoStartPowerShellScript calls IToolsService.RunPowerShellScript.
            return await Grpcexecuter().Execute(DoStartPowerShellScript, request, GetExecutionKey(StringCache.gi(-1159027967)));
        }
        
        /// <summary>
        /// A static method, so it depends on no instance state. Because the cached prefix comes
        /// first, every key built here starts the same way and differs only in the name part.
        /// </summary>
        private static string GetExecutionKey(string name)
        {
            return StringCache.gi(-1159025099) + name;
        }        

       
        public override async Task<ResponseStatus> CancelImportMigrationItems(CancelImportMigrationItemsRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // This key is passed to Execute as the cached string itself, without the
            // GetExecutionKey prefix.
            return await Grpcexecuter().Execute(DoCancelImportFilesCommand, request, StringCache.gi(-1159027365));
        }

        public override async Task<ToolResponseStatus> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // Like the cancel RPC above, this passes a cached string directly rather than a
            // prefixed key.
            return await Grpcexecuter().Execute(DoClearConnectionDropboxTokens, request, StringCache.gi(-1159027458));
        }

        public override async Task<ResponseStatus> DeleteMigrationReport(DeleteMigrationReportRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoDeleteDeleteMigrationReport, request, StringCache.gi(-1159027458));
        }

        /// <summary>
        /// The reply is a DeleteGoogleSpaceResponse converted from the domain result, not a bare
        /// status.
        /// </summary>
        public override async Task<DeleteGoogleSpaceResponse> DeleteGoogleSpaces(DeleteGoogleSpacesRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            return await Grpcexecuter().Execute(DoDeleteGoogleSpaces, request, GetExecutionKey(StringCache.gi(-1159027825)));
        }
        
        private ValueTask<ResponseStatus> DoDeleteArchivedProject(DeleteArchivedProjectRequest request)
        {
            // Convert first, so the domain service only ever sees its own request type and not the
            // protobuf message.
            var deleteArchivedProjectRequest = request.FromGrpcModel();
             // The domain call's return value, if any, is ignored. An exception raised here
             // escapes the worker before any Ok status is built and goes to Execute.
             _toolsService.DeleteArchivedProject(deleteArchivedProjectRequest);
            // Ok means only that the domain call returned without throwing; nothing from the
            // deletion result is reported.
            return new ValueTask<ResponseStatus>(new ResponseStatus{Status = Proto.Enums.Status.Ok});
        }

        private ValueTask<ResponseStatus> DoDeleteConfigBatch(DeleteConfigBatchRequest request)
        {

            var deleteConfigBatchRequest = request.FromGrpcModel();
             // Same pattern as DoDeleteArchivedProject: the call's outcome is not inspected, and
             // the reply is Ok as long as no exception occurs.
             _toolsService.DeleteConfigBatch(deleteConfigBatchRequest);
            return new ValueTask<ResponseStatus>(new ResponseStatus{Status = Proto.Enums.Status.Ok});
        }

        private ValueTask<ClearMigrationHistoryResponse> DoClearMigrationHistory(ClearMigrationHistoryRequest request)
        {

            var clearHistoryRequest = request.FromGrpcModel();
            // The RPC is named ClearMigrationHistory, but the domain method is ClearHistory; its
            // result is converted straight into the reply.
            return new ValueTask<ClearMigrationHistoryResponse>(_toolsService.ClearHistory(clearHistoryRequest).ToGrpcModel());
        }

        private ValueTask<CheckImportMigrationStateResponse> DoCheckImportMigrationState(CheckImportMigrationStateRequest request)
        {
            var result = request.FromGrpcModel();
            // Whatever state the domain service reports is passed through unchanged after
            // conversion.
            return new ValueTask<CheckImportMigrationStateResponse>(_toolsService.CheckImportMigrationState(result).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearCacheBoxToken(ClearCacheBoxTokenRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            // These token-clearing workers have no status of their own; the ToolResponseStatus
            // comes entirely from ToGrpcModel on the domain result.
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearCacheBoxToken(domainRequest).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearCacheDropboxToken(ClearCacheDropboxTokenRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearCacheDropboxToken(domainRequest).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearCacheGoogleToken(ClearCacheGoogleTokenRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearCacheGoogleToken(domainRequest).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearCacheMicrosoftOfficeToken(ClearCacheMicrosoftOfficeTokenRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            // The Microsoft Office RPC maps to the domain method ClearCacheOffice365Token.
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearCacheOffice365Token(domainRequest).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearGoogleDriveMappings(ClearGoogleDriveMappingsRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearGoogleDriveMappings(domainRequest).ToGrpcModel());
        }

        private ValueTask<ToolResponseStatus> DoClearGoogleVaultMappings(ClearGoogleVaultMappingsRequest request)
        {
            var domainRequest = request.FromGrpcModel();
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearGoogleVaultMappings(domainRequest).ToGrpcModel());
        }

        private ValueTask<GetImapFoldersResponse?> DoGetImapFolders(GetImapFoldersRequest? request)
        {
            var baseToolsRequest = request.FromGrpcModel();
            // Converts in both directions around IToolsService.GetImapFolders, keeping the
            // nullable reply type of the override.
            return new ValueTask<GetImapFoldersResponse?>(_toolsService.GetImapFolders(baseToolsRequest).ToGrpcModel());
        }

        private ValueTask<CheckImportMigrationStateResponse> DoRunImportMigrationItemsFromSource(ImportMigrationItemsFromSourceRequest request)
        {

            var migrationItemsFromSourceRequest = request.FromGrpcModel();
            // Calls RunImportMigrationItems and converts its result to the state-response type
            // declared by the RPC.
            return new ValueTask<CheckImportMigrationStateResponse>(_toolsService.RunImportMigrationItems(migrationItemsFromSourceRequest).ToGrpcModel());
        }

        private ValueTask<RunPowerShellFunctionResponse> DoStartPowerShellFunction(StartPowerShellFunctionRequest request)
        {
            var startPowerShellFunction = request.FromGrpcModel();
            // The Start and Run function workers differ only in the request type and the
            // IToolsService method they call. Both convert to RunPowerShellFunctionResponse.
            return new ValueTask<RunPowerShellFunctionResponse>(_toolsService.StartPowerShellFunction(startPowerShellFunction).ToGrpcModel());
        }

        private ValueTask<RunPowerShellFunctionResponse> DoRunPowerShellFunction(RunPowerShellFunctionRequest request)
        {
            var runPowerShellFunction = request.FromGrpcModel();
            return new ValueTask<RunPowerShellFunctionResponse>(_toolsService.RunPowerShellFunction(runPowerShellFunction).ToGrpcModel());
        }

        private ValueTask<RunPowerShellFunctionResponse> DoStartPowerShellScript(RunPowerShellScriptRequest request)
        {
            var powerShellScript = request.FromGrpcModel();
            // The script result is converted to the same RunPowerShellFunctionResponse type the
            // function workers use.
            return new ValueTask<RunPowerShellFunctionResponse>(_toolsService.RunPowerShellScript(powerShellScript).ToGrpcModel());
        }

        private ValueTask<ResponseStatus> DoCancelImportFilesCommand(CancelImportMigrationItemsRequest request)
        {
            // Despite its name, jobId holds the whole converted request, and that whole request is
            // what gets passed to the cancel call.
            var jobId = request.FromGrpcModel();
            _toolsService.CancelImportMigrationItems(jobId);
            // A fixed Ok, as in the other workers whose domain calls return nothing to convert.
            return new ValueTask<ResponseStatus>(new ResponseStatus{Status = Proto.Enums.Status.Ok});

        }

        private ValueTask<ToolResponseStatus> DoClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request)
        {
            var clearConnectionDropboxTokensRequest = request.FromGrpcModel();
            // Returns the converted domain ToolResponseStatus, so failures the domain service
            // reports as a status rather than an exception reach the client.
            return new ValueTask<ToolResponseStatus>(_toolsService.ClearConnectionDropboxTokens(clearConnectionDropboxTokensRequest).ToGrpcModel());
        }

        private ValueTask<ResponseStatus> DoDeleteDeleteMigrationReport(DeleteMigrationReportRequest request)
        {
            var deleteMigrationReportRequest = request.FromGrpcModel();
            // The domain call's outcome is not inspected; Ok follows whenever it returns normally.
            _toolsService.DeleteMigrationReport(deleteMigrationReportRequest);
            return new ValueTask<ResponseStatus>(new ResponseStatus{Status = Proto.Enums.Status.Ok});

        }

        private ValueTask<DeleteGoogleSpaceResponse> DoDeleteGoogleSpaces(DeleteGoogleSpacesRequest request)
        {
            var userSpace = request.FromGrpcModel();
            // The converted domain result becomes the DeleteGoogleSpaceResponse returned by
            // DeleteGoogleSpaces.
            return new ValueTask<DeleteGoogleSpaceResponse>(_toolsService.DeleteGoogleSpaces(userSpace).ToGrpcModel());
        }
    }
}
