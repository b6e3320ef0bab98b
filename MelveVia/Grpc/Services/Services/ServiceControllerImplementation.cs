/*
 * Exposes gRPC endpoints that stop, start, restart or upgrade a service and read its event log,
 * each forwarding to an injected IServiceController. Every public RPC first checks that its
 * request and call context are not null. It then passes a private handler, the request and a task
 * name to one shared GrpcServiceExecuter. Each handler calls the controller synchronously and
 * wraps the outcome in a response message.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;
using Grpc.Core;
using System;
using System.Threading.Tasks;
using static EnsureThat.EnsureArg;
using EmptyRequest = MelveVia.Grpc.Proto.Common.EmptyRequest;
using ResponseStatus = MelveVia.Grpc.Proto.Common.ResponseStatus;

namespace MelveVia.Grpc.Services.Services
{
    /// <summary>
    /// Implementation of a service controller gRPC service
    /// </summary>
    public class ServiceControllerImplementation : ServiceController.ServiceControllerBase
    {
        /// <summary>
        /// Assigned once in the constructor and never null afterwards, so the handlers call it
        /// without checks.
        /// </summary>
        private readonly IServiceController serviceController;

        /// <summary>
        /// A single executer instance serves every RPC on this object, so all calls share whatever
        /// behaviour its constructor arguments configure.
        /// </summary>
        private GrpcServiceExecuter executer = new GrpcServiceExecuter(false, 3600, 5);

        public ServiceControllerImplementation(IServiceController serviceController)
        {
            this.serviceController = serviceController ?? throw new ArgumentNullException(nameof(serviceController));
        }

        /// <summary>
        /// The RPC methods reach the executer only through this property.
        /// </summary>
        private GrpcServiceExecuter Executer
        {
            get => executer;
            set => executer = value;
        }

        /// <summary>
        /// Stops the service
        /// </summary>
        public override async Task<ResponseStatus> Stop(EmptyRequest request, ServerCallContext context)
        {
            // These checks throw before anything is handed to the executer, so a null request
            // never reaches a handler.
            IsNotNull(request, nameof(request));
            IsNotNull(context, nameof(context));

            return await Executer.ExecuteAsync(HandleStop, request, GetTaskName(nameof(HandleStop)));
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        public override async Task<ResponseStatus> Start(EmptyRequest request, ServerCallContext context)
        {
            IsNotNull(request, nameof(request));
            IsNotNull(context, nameof(context));

            return await Executer.ExecuteAsync(HandleStart, request, GetTaskName(nameof(HandleStart)));
        }

        /// <summary>
        /// Restarts the service
        /// </summary>
        public override async Task<ResponseStatus> Restart(EmptyRequest request, ServerCallContext context)
        {
            IsNotNull(request, nameof(request));
            IsNotNull(context, nameof(context));

            return await Executer.ExecuteAsync(HandleRestart, request, GetTaskName(nameof(HandleRestart)));
        }

        /// <summary>
        /// Returns the latest event log entries
        /// </summary>
        public override async Task<GetLatestEventLogEntriesResponse> GetLatestEventLogEntries(
            GetLatestEventLogEntriesRequest request, ServerCallContext context)
        {
            IsNotNull(request, nameof(request));
            IsNotNull(context, nameof(context));

            return await Executer.ExecuteAsync(HandleGetLatestEventLogEntries, request,
                GetTaskName(nameof(HandleGetLatestEventLogEntries)));
        }

        /// <summary>
        /// Upgrades the service
        /// </summary>
        public override async Task<ResponseStatus> Upgrade(UpgradeRequest request, ServerCallContext context)
        {
            IsNotNull(request, nameof(request));
            IsNotNull(context, nameof(context));

            // Follows the same executer pattern as the other RPCs, passing the handler as a lambda
            // rather than a method group.
            return await Executer.ExecuteAsync(x => HandleUpgrade(x), request, GetTaskName(nameof(HandleUpgrade)));
        }

        /// <summary>
        /// Prefixes the class name, so GetTaskName("HandleStop") gives
        /// "ServiceControllerImplementation.HandleStop".
        /// </summary>
        private static string GetTaskName(string name)
        {
            return $"{nameof(ServiceControllerImplementation)}.{name}";
        }

        private async Task<ResponseStatus> HandleUpgrade(UpgradeRequest request)
        {
            // Status Ok is reported once this call returns; if it throws, the handler exits before
            // any status is built.
            serviceController.Upgrade(request.InstallerUrl, request.VersionToUpgrade);
            // Wrapping the result in an already-completed ValueTask lets this synchronous work fit
            // the async handler shape the executer expects.
            return await new ValueTask<ResponseStatus>(new ResponseStatus() { Status = Proto.Enums.Status.Ok });
        }

        private async Task<ResponseStatus> HandleStop(EmptyRequest _)
        {
            // As with Upgrade, Ok means only that Stop returned without throwing.
            serviceController.Stop();
            return await new ValueTask<ResponseStatus>(new ResponseStatus() { Status = Proto.Enums.Status.Ok });
        }

        private async Task<ResponseStatus> HandleStart(EmptyRequest _)
        {
            // Ok means only that Start returned without throwing.
            serviceController.Start();
            return await new ValueTask<ResponseStatus>(new ResponseStatus() { Status = Proto.Enums.Status.Ok });
        }

        private async Task<ResponseStatus> HandleRestart(EmptyRequest _)
        {
            // Ok means only that Restart returned without throwing.
            serviceController.Restart();
            return await new ValueTask<ResponseStatus>(new ResponseStatus() { Status = Proto.Enums.Status.Ok });
        }

        private async Task<GetLatestEventLogEntriesResponse> HandleGetLatestEventLogEntries(
            GetLatestEventLogEntriesRequest request)
        {
            // The page token and record limit pass through unchanged, and MinLevel is cast by
            // number, so both level enums must keep matching values; ToGrpcModel then converts the
            // result into the response message.
            return await new ValueTask<GetLatestEventLogEntriesResponse>(
                serviceController.GetEventLogs(request.NextPageToken, request.MaxRecords, (Common.Models.Enums.EventLogLevel)request.MinLevel)
                    .ToGrpcModel());
        }
    }
}
