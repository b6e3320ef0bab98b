/*
 * Receives gRPC "publish" calls carrying events and relays them: most events are mapped from their
 * gRPC messages by GrpcModelsMapper and passed to IWebEventsToBrowser, migration readiness scan
 * events go to IMigrationReadinessEventResolver, and a stop-PowerShell request is turned into a
 * result by IPowerShellUtil and then sent on to the browser side. Each public RPC checks its
 * arguments, then hands a private Handle method, the request and a "WebService."-prefixed
 * operation name to one shared GrpcServiceExecuter, which runs the handler. Handlers that need the
 * caller's identity first set the user context from the request's ids, then do their work. A
 * handler that finishes returns a Success status; exceptions from the mapper, the context setter
 * or the event targets leave the handler without one.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;
using NLog;

namespace MelveVia.Grpc.Services.Services
{
    /// <summary>
    /// Each RPC override follows the same shape: null checks, then delegation to a private handler
    /// that holds the actual logic.
    /// </summary>
    public class WebServiceImplementation : WebService.WebServiceBase
    {
        /// <summary>
        /// Joined with an RPC method name by GetOperationName to label each execution.
        /// </summary>
        private const string OperationNamePrefix = "WebService.";

        /// <summary>
        /// Static, so every instance shares one logger; only SetUserContext writes to it.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Target for all browser-bound events, including the PowerShell stop result.
        /// </summary>
        private readonly IWebEventsToBrowser _webEventsToBrowser;
        /// <summary>
        /// Receives only the two migration readiness scan events.
        /// </summary>
        private readonly IMigrationReadinessEventResolver _scanResolver;
        /// <summary>
        /// Used only through SetUserContext, before the scan and PowerShell handlers do their work.
        /// </summary>
        private readonly IUserContextSetter _userContextSetter;
        private readonly IPowerShellUtil _powerShellUtil;
        /// <summary>
        /// One executer per service instance, built with fixed arguments; every RPC in this class
        /// runs through it.
        /// </summary>
        private GrpcServiceExecuter _grpcServiceExecuter = new GrpcServiceExecuter(false, 3600, 5);

        public WebServiceImplementation(IWebEventsToBrowser webEventsToBrowser,
            IMigrationReadinessEventResolver migrationReadinessEventResolver, IUserContextSetter userContextSetter, IPowerShellUtil powerShellUtil)
        {
            // Each dependency is checked here so a missing one fails when the service is built,
            // not on the first call that needs it.
            _webEventsToBrowser = webEventsToBrowser ?? throw new System.ArgumentNullException(nameof(webEventsToBrowser));
            _scanResolver = migrationReadinessEventResolver ?? throw new System.ArgumentNullException(nameof(migrationReadinessEventResolver));
            _userContextSetter = userContextSetter ?? throw new System.ArgumentNullException(nameof(userContextSetter));
            _powerShellUtil = powerShellUtil ?? throw new System.ArgumentNullException(nameof(powerShellUtil));
        }

        /// <summary>
        /// All RPCs read the executer through this property rather than the field.
        /// </summary>
        private GrpcServiceExecuter ServiceExecuter
        {
            get { return _grpcServiceExecuter; }
            set { _grpcServiceExecuter = value; }
        }

        public override async Task<ResponseStatus> PublishArchivedProjectDeleted(
            PublishArchivedProjectDeletedRequest request, ServerCallContext context)
        {
            // EnsureArg throws before any handler runs, so a null request or context never reaches
            // the executer.
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The method group is passed, not called; the executer invokes it with the request and
            // awaits its ResponseStatus.
            return await ServiceExecuter.ExecuteAsync(HandleArchivedProjectDeleted, request, GetOperationName(nameof(PublishArchivedProjectDeleted)));
        }

        public override async Task<ResponseStatus> PublishEnvironmentScanStateChanged(
            PublishEnvironmentScanStateChangedRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // Same pattern: the handler maps the request and forwards it to the browser events
            // target.
            return await ServiceExecuter.ExecuteAsync(HandleEnvironmentScanStateChanged, request, GetOperationName(nameof(PublishEnvironmentScanStateChanged)));
        }

        public override async Task<ResponseStatus> PublishExportRedisMigrationHistoryCompleted(
            PublishExportRedisMigrationHistoryCompletedRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await ServiceExecuter.ExecuteAsync(HandleExportRedisMigrationHistoryCompleted, request, GetOperationName(nameof(PublishExportRedisMigrationHistoryCompleted)));
        }

        public override async Task<ResponseStatus> PublishGenerateReportCompleted(PublishGenerateReportCompletedRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // Routed to HandleGenerateReportCompleted, which maps the request before awaiting the
            // browser notification.
            return await ServiceExecuter.ExecuteAsync(HandleGenerateReportCompleted, request, GetOperationName(nameof(PublishGenerateReportCompleted)));
        }

        public override async Task<ResponseStatus> PublishNewNotification(PublishNewNotificationRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The context is only null-checked; no handler reads it.
            return await ServiceExecuter.ExecuteAsync(HandleNewNotification, request, GetOperationName(nameof(PublishNewNotification)));
        }

        public override async Task<ResponseStatus> PublishOverallStateChanged(
            PublishOverallStateChangedRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await ServiceExecuter.ExecuteAsync(HandleOverallStateChanged, request, GetOperationName(nameof(PublishOverallStateChanged)));
        }

        public override async Task<ResponseStatus> PublishSecondaryMigrationServicesUpdated(EmptyRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The request carries no data, so the handler forwards no payload.
            return await ServiceExecuter.ExecuteAsync(HandleSlavesUpdated, request, GetOperationName(nameof(PublishSecondaryMigrationServicesUpdated)));
        }

        public override async Task<ResponseStatus> PublishCompleteMigrationReadinessScan(
            PublishCompleteMigrationReadinessScanRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // This handler sets the user context before the resolver sees the scan.
            return await ServiceExecuter.ExecuteAsync(HandleCompleteMigrationReadinessScan, request, GetOperationName(nameof(PublishCompleteMigrationReadinessScan)));
        }

        public override async Task<ResponseStatus> PublishPollingMigrationReadinessScan(
            PublishPollingMigrationReadinessScanRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // Like the completed-scan RPC, but the handler calls the resolver's polling entry
            // point.
            return await ServiceExecuter.ExecuteAsync(HandlePollingMigrationReadinessScan, request, GetOperationName(nameof(PublishPollingMigrationReadinessScan)));
        }

        /// <summary>
        /// The only RPC that uses IPowerShellUtil; its handler produces a result and then publishes
        /// it.
        /// </summary>
        public override async Task<ResponseStatus> PublishStopPowerShellFunction(StopPowerShellFunctionRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await ServiceExecuter.ExecuteAsync(HandleStopPowerShellFunction, request, GetOperationName(nameof(PublishOverallStateChanged)));
        }

        /// <summary>
        /// Any failure is logged and rethrown, so the caller's handler does not run under
        /// whatever user context was already in place instead of the one from this request.
        /// </summary>
        private void SetUserContext(System.Guid customerId, System.Guid userId, System.Guid configurationId)
        {
            try
            {
                // Parameter order differs from this method's own: userId goes first and customerId
                // second, and the last argument is always an empty string.
                _userContextSetter.SetUserContext(userId, customerId, configurationId, string.Empty);
                // Trace level, so the ids show up in logs only when that level is enabled.
                _logger.Trace("customerId: {customerId},configurationId: {configurationId},userId: {userId}", customerId, configurationId, userId);
            }
            catch (System.Exception e)
            {
                _logger.Error(e, "Failed to set user context");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        private static string GetOperationName(string methodName)
        {
            // For example, "PublishNewNotification" becomes "WebService.PublishNewNotification".
            return OperationNamePrefix + methodName;
        }

        private async Task<ResponseStatus> HandleArchivedProjectDeleted(PublishArchivedProjectDeletedRequest request)
        {
            // Mapping runs first, so a mapper exception stops the call before anything reaches the
            // browser target.
            await _webEventsToBrowser.OnArchivedProjectDeleted(GrpcModelsMapper.FromGrpcModel(request));
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleEnvironmentScanStateChanged(PublishEnvironmentScanStateChangedRequest request)
        {
            // Success is returned only after the browser-side task completes.
            await _webEventsToBrowser.OnEnvironmentScanStateChanged(GrpcModelsMapper.FromGrpcModel(request));
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleExportRedisMigrationHistoryCompleted(PublishExportRedisMigrationHistoryCompletedRequest request)
        {
            // The mapped model is kept in a local only for readability; the flow matches the other
            // browser handlers.
            var internalRequest = GrpcModelsMapper.FromGrpcModel(request);
            await _webEventsToBrowser.OnExportRedisMigrationHistoryCompleted(internalRequest);
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleGenerateReportCompleted(PublishGenerateReportCompletedRequest request)
        {
            var internalRequest = GrpcModelsMapper.FromGrpcModel(request);
            await _webEventsToBrowser.OnGenerateReportCompleted(internalRequest);
            return new ResponseStatus() { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleNewNotification(PublishNewNotificationRequest request)
        {
            // The notification is converted to the internal model and awaited like every other
            // browser event.
            await _webEventsToBrowser.OnNewNotification(GrpcModelsMapper.FromGrpcModel(request));
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleOverallStateChanged(PublishOverallStateChangedRequest request)
        {
            // This event goes to OnMigrationStateChanged on the browser target.
            await _webEventsToBrowser.OnMigrationStateChanged(GrpcModelsMapper.FromGrpcModel(request));
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleSlavesUpdated(EmptyRequest request)
        {
            // No mapper call here, since EmptyRequest has nothing to convert.
            await _webEventsToBrowser.OnSlavesUpdated();
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleCompleteMigrationReadinessScan(PublishCompleteMigrationReadinessScanRequest request)
        {
            // The mapped request supplies both the ids for the user context and the payload for
            // the resolver.
            var migrationReadinessScanRequest = GrpcModelsMapper.FromGrpcModel(request);
            // Context is set first so CompletedScan runs under this request's customer, user and
            // configuration; if setting fails, the resolver is never called.
            SetUserContext(migrationReadinessScanRequest.CustomerId, migrationReadinessScanRequest.UserId, migrationReadinessScanRequest.ConfigurationId);
            // Success is returned as soon as CompletedScan returns.
            _scanResolver.CompletedScan(migrationReadinessScanRequest);
            return new ResponseStatus() { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandlePollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request)
        {
            var grpcRequest = GrpcModelsMapper.FromGrpcModel(request);
            // Same order as the completed-scan handler: set context from the mapped ids, then hand
            // the request to the resolver.
            SetUserContext(grpcRequest.CustomerId, grpcRequest.UserId, grpcRequest.ConfigurationId);
            _scanResolver.PollingScan(grpcRequest);
            return new ResponseStatus() { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }

        private async Task<ResponseStatus> HandleStopPowerShellFunction(StopPowerShellFunctionRequest request)
        {
            // The mapped request provides the ids for the context and is also the input to
            // GetPowerShellResult.
            var grpcRequest = GrpcModelsMapper.FromGrpcModel(request);
            // Context must be set before GetPowerShellResult, which runs next under it.
            SetUserContext(grpcRequest.CustomerId, grpcRequest.UserId, grpcRequest.ConfigurationId);
            // The result is computed synchronously and only then sent on, so the browser receives
            // whatever this call produced.
            var grpcResult = _powerShellUtil.GetPowerShellResult(grpcRequest);
            // Success is returned only after the browser side has been told that the PowerShell
            // function stopped.
            await _webEventsToBrowser.OnPowerShellStopped(grpcResult);
            return new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success };
        }
    }
}
