/*
 * Exposes the tools service to callers as a gRPC client that turns domain requests into remote
 * calls. Each public method first checks its argument with EnsureArg, then hands a private inner
 * method and that argument to GrpcServiceExecuter.Execute, together with either the method name or
 * BuildActionInfo built from it. The inner method converts the domain model to a proto request
 * with ToGrpcModel, calls the generated stub with the shared CallOptions, and maps the reply back
 * with FromGrpcModel. All calls on an instance go through the one stub built in the constructor.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using System;
using System.Collections.Generic;
using NLog;
using ClearConnectionDropboxTokensRequest = MelveVia.Grpc.Common.Models.ClearConnectionDropboxTokensRequest;
using DeleteMigrationReportRequest = MelveVia.Grpc.Common.Models.DeleteMigrationReportRequest;
using ImportMigrationItemsFromSourceRequest = MelveVia.Grpc.Common.Models.ImportMigrationItemsFromSourceRequest;

namespace MelveVia.Grpc.Clients.Services
{
	public partial class ToolsServiceClient : BaseServiceClient, IToolsService
	{
		/// <summary>
		/// The logger is static, so every client instance writes under the same explicit logger
		/// name.
		/// </summary>
		private static readonly ILogger _logger = LogManager.GetLogger("ToolsServiceClient");
		/// <summary>
		/// The generated stub is named with its full path because its simple name,
		/// ToolsServiceClient, would otherwise resolve to this class.
		/// </summary>
		private readonly MelveVia.Grpc.Proto.Services.ToolsService.ToolsServiceClient _client;

		public ToolsServiceClient(IGrpcServiceConfig serviceConfig) : base(serviceConfig, false)
		{
			// This reads _serviceConfig from the base class, which works because the base
			// constructor runs before this body. The stub's channel therefore targets the host and
			// port from the config passed in.
			_client = new MelveVia.Grpc.Proto.Services.ToolsService.ToolsServiceClient(BuildChannelCallInvoker(_serviceConfig.Host, _serviceConfig.Port));
			_logger.Trace("Clients.ToolsServiceClient initialized for {0}:{1}", serviceConfig.Host, serviceConfig.Port);
		}

		public void CancelImportMigrationItems(string configurationId)
		{
			// Null or empty ids throw here, before anything reaches the executer or the network.
			EnsureArg.IsNotNullOrEmpty(configurationId, nameof(configurationId));
			// This passes the plain method name as a positional argument instead of an actionInfo
			// built by BuildActionInfo, as ClearConnectionDropboxTokens also does. A void call has
			// no result to return.
			GrpcServiceExecuter.Execute(CancelImportMigrationItemsInner, configurationId,
				nameof(CancelImportMigrationItems));
		}

		public ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId)
		{
			EnsureArg.IsNotNullOrEmpty(configurationId, nameof(configurationId));
			return GrpcServiceExecuter.Execute(CheckImportMigrationStateInner, configurationId,
				actionInfo: BuildActionInfo(nameof(CheckImportMigrationState)));
		}

		public ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(ClearCacheBoxTokenInner, request,
				actionInfo: BuildActionInfo(nameof(ClearCacheBoxToken)));
		}

		public EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			// The lambda captures request directly and ignores the value Execute passes in as s.
			// Only the captured request reaches EnableCentralisedLoggingInner, and the later
			// lambda-based methods follow the same pattern.
			return GrpcServiceExecuter.Execute(s => EnableCentralisedLoggingInner(request), request,
				actionInfo: BuildActionInfo(nameof(EnableCentralisedLogging)));
		}

		public ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(ClearCacheDropboxTokenInner, request,
				actionInfo: BuildActionInfo(nameof(ClearCacheDropboxToken)));
		}

		public ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			// Like CancelImportMigrationItems, this passes the name positionally rather than
			// through BuildActionInfo.
			return GrpcServiceExecuter.Execute(ClearConnectionDropboxTokensInner, request,
				nameof(ClearConnectionDropboxTokens));
		}

		public ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(ClearCacheGoogleTokenInner, request,
				actionInfo: BuildActionInfo(nameof(ClearCacheGoogleToken)));
		}

		public ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			// Office 365 requests are sent through the stub's ClearCacheMicrosoftOfficeToken call,
			// so the public name and the RPC name differ.
			return GrpcServiceExecuter.Execute(ClearCacheMicrosoftOfficeTokenInner, request,
				actionInfo: BuildActionInfo(nameof(ClearCacheOffice365Token)));
		}

		public ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(ClearGoogleDriveMappingsInner, request,
				actionInfo: BuildActionInfo(nameof(ClearGoogleDriveMappings)));
		}

		public ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(ClearGoogleVaultMappingsInner, request,
				actionInfo: BuildActionInfo(nameof(ClearGoogleVaultMappings)));
		}

		public ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			// ClearHistoryInner, like the other lambda-called inner methods, is not declared in
			// this part of the partial class.
			return GrpcServiceExecuter.Execute(s => ClearHistoryInner(request), request,
				actionInfo: BuildActionInfo(nameof(ClearHistory)));
		}

		public void DeleteArchivedProject(DeleteArchivedProjectEvent request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			GrpcServiceExecuter.Execute(s => DeleteArchivedProjectInner(request), request,
				actionInfo: BuildActionInfo(nameof(DeleteArchivedProject)));
		}

		public void DeleteConfigBatch(DeleteConfigBatchEvent request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			GrpcServiceExecuter.Execute(s => DeleteConfigBatchInner(request), request,
				actionInfo: BuildActionInfo(nameof(DeleteConfigBatch)));
		}

		public void DeleteMigrationReport(DeleteMigrationReportRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			GrpcServiceExecuter.Execute(s => DeleteMigrationReportInner(request), request,
				actionInfo: BuildActionInfo(nameof(DeleteMigrationReport)));
		}

		public ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest)
		{
			EnsureArg.IsNotNull(googleSpaceRequest, nameof(googleSpaceRequest));
			// The parameter keeps its own name, googleSpaceRequest, and that name flows into the
			// EnsureArg failure message.
			return GrpcServiceExecuter.Execute(s => DeleteGoogleSpacesInner(googleSpaceRequest), googleSpaceRequest,
				actionInfo: BuildActionInfo(nameof(DeleteGoogleSpaces)));
		}

		public ActionResult<List<string>> GetImapFolders(BaseToolsRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(s => GetImapFoldersInner(request), request,
				actionInfo: BuildActionInfo(nameof(GetImapFolders)));
		}

		public ActionResult<ImportMigrationItemsState> RunImportMigrationItems(
			ImportMigrationItemsFromSourceRequest request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			// ImportMigrationItemsFromSource is the inner method for this call, despite lacking
			// the Inner suffix the other helpers use.
			return GrpcServiceExecuter.Execute(ImportMigrationItemsFromSource, request,
				actionInfo: BuildActionInfo(nameof(RunImportMigrationItems)));
		}

		public ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context,
			TimeSpan? timeout = null)
		{
			EnsureArg.IsNotNull(context, nameof(context));
			// Only the context reaches the executer and the inner method.
			return GrpcServiceExecuter.Execute(RunPowerShellFunctionInner, context,
				actionInfo: BuildActionInfo(nameof(RunPowerShellFunction)));
		}

		public ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters)
		{
			EnsureArg.IsNotNull(parameters, nameof(parameters));
			return GrpcServiceExecuter.Execute(RunPowerShellScriptInner, parameters,
				actionInfo: BuildActionInfo(nameof(RunPowerShellScript)));
		}

		public ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request)
		{
			EnsureArg.IsNotNull(request, nameof(request));
			return GrpcServiceExecuter.Execute(StartPowerShellFunctionInner, request,
				actionInfo: BuildActionInfo(nameof(StartPowerShellFunction)));
		}

		private void CancelImportMigrationItemsInner(string configurationId)
		{
			var grpcRequest = new CancelImportMigrationItemsRequest { ConfigurationId = configurationId };
			// The reply from the stub is discarded, so callers learn only whether the call threw.
			_client.CancelImportMigrationItems(grpcRequest, CallOptions);
		}

		private ActionResult<ImportMigrationItemsState> CheckImportMigrationStateInner(string configurationId)
		{
			var grpcRequest = new CheckImportMigrationStateRequest { ConfigurationId = configurationId };
			// FromGrpcModel wraps the proto state reply into the ActionResult that the public
			// CheckImportMigrationState returns through the executer.
			return _client.CheckImportMigrationState(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearCacheBoxTokenInner(DomainToolsRequest request)
		{
			// The same DomainToolsRequest feeds several RPCs. The generic argument of ToGrpcModel
			// picks which proto request type is built, here ClearCacheBoxTokenRequest, and the
			// sibling methods below pick Dropbox, Google, Microsoft Office, Drive and Vault
			// request types the same way.
			var grpcRequest = request.ToGrpcModel<ClearCacheBoxTokenRequest>();
			return _client.ClearCacheBoxToken(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearCacheDropboxTokenInner(DomainToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel<ClearCacheDropboxTokenRequest>();
			return _client.ClearCacheDropboxToken(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearConnectionDropboxTokensInner(ClearConnectionDropboxTokensRequest request)
		{
			// Unlike the DomainToolsRequest helpers, this conversion needs no type argument,
			// because the aliased domain request has its own ToGrpcModel mapping.
			var grpcRequest = request.ToGrpcModel();
			return _client.ClearConnectionDropboxTokens(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearCacheGoogleTokenInner(DomainToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel<ClearCacheGoogleTokenRequest>();
			return _client.ClearCacheGoogleToken(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearCacheMicrosoftOfficeTokenInner(DomainToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel<ClearCacheMicrosoftOfficeTokenRequest>();
			// This method is reached from ClearCacheOffice365Token, since its name does not match
			// the public method it serves.
			return _client.ClearCacheMicrosoftOfficeToken(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearGoogleDriveMappingsInner(DomainToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel<ClearGoogleDriveMappingsRequest>();
			return _client.ClearGoogleDriveMappings(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<bool> ClearGoogleVaultMappingsInner(DomainToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel<ClearGoogleVaultMappingsRequest>();
			// Vault and Drive mappings share the DomainToolsRequest shape and differ only in the
			// proto request type and the stub method called.
			return _client.ClearGoogleVaultMappings(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<ImportMigrationItemsState> ImportMigrationItemsFromSource(
			ImportMigrationItemsFromSourceRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			// The returned state comes from the same ImportMigrationItemsState mapping as
			// CheckImportMigrationStateInner, so a run and a later status check report through one
			// result type.
			return _client.ImportMigrationItemsFromSource(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<PowerShellReturnOutput> RunPowerShellFunctionInner(PowerShellFunctionContext context)
		{
			var grpcRequest = context.ToGrpcModel();
			// The whole PowerShellFunctionContext is converted in one step, and the proto output
			// is mapped back into PowerShellReturnOutput.
			return _client.RunPowerShellFunction(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<PowerShellReturnOutput> RunPowerShellScriptInner(ExecutePowershellParametersDto parameters)
		{
			var grpcRequest = parameters.ToGrpcModel();
			// This shares the PowerShellReturnOutput result type with the function calls, so
			// callers handle script and function output alike.
			return _client.RunPowerShellScript(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<PowerShellReturnOutput> StartPowerShellFunctionInner(StartPowerShellFunction request)
		{
			var grpcRequest = request.ToGrpcModel();
			// StartPowerShellFunction uses a distinct stub method from RunPowerShellFunction but
			// maps its reply to the same PowerShellReturnOutput.
			return _client.StartPowerShellFunction(grpcRequest, CallOptions).FromGrpcModel();
		}
	}
}
