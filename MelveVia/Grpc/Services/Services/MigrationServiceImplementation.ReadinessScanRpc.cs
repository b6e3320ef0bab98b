/*
 * Serves the gRPC migration endpoints by checking each call's arguments and handing a private
 * handler, the request and an error message to the executer returned by GetServiceExecuter, which
 * runs the handler and produces the reply. The private handlers here call primaryMigrationService
 * or eventsSubscriber synchronously, after converting gRPC models with GrpcModelsMapper where
 * needed. They then wrap the result in an already-completed ValueTask, so no real asynchronous
 * work happens inside them. The only state they touch is those two service fields, shared by every
 * call on this class.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Plans;
using MelveVia.Grpc.Common.Models.Types;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Enums;
using MelveVia.Grpc.Proto.Models;
using MelveVia.Grpc.Proto.Models.Plans;
using MelveVia.Grpc.Proto.Models.Types;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Microsoft.Extensions.Options;
using ServerCallContext = Grpc.Core.ServerCallContext;
using ActiveSecondaryServersDataResponse = MelveVia.Grpc.Proto.Services.ActiveSecondaryServersDataResponse;
using BulkRestartMigrationItemsRequest = MelveVia.Grpc.Proto.Services.BulkRestartMigrationItemsRequest;
using EmptyRequest = MelveVia.Grpc.Proto.Common.EmptyRequest;
using GetSecondaryServiceSettingsDefaultsRequest = MelveVia.Grpc.Proto.Services.GetSecondaryServiceSettingsDefaultsRequest;
using GetSecondaryServiceSettingsDefaultsResponse = MelveVia.Grpc.Proto.Services.GetSecondaryServiceSettingsDefaultsResponse;
using GrpcModelsMapper = MelveVia.Grpc.Common.Utils.GrpcModelsMapper;
using MigrationServiceBase = MelveVia.Grpc.Proto.Services.MigrationService.MigrationServiceBase;
using MigrationRequest = MelveVia.Grpc.Proto.Services.MigrationRequest;
using MigrationProcessStateResponse = MelveVia.Grpc.Proto.Services.MigrationProcessStateResponse;
using MigrationReadinessScanRequest = MelveVia.Grpc.Proto.Services.MigrationReadinessScanRequest;
using OAuth2SaveRequest = MelveVia.Grpc.Proto.Services.OAuth2SaveRequest;
using PublishStateChangedRequest = MelveVia.Grpc.Proto.Services.PublishStateChangedRequest;
using PublishSecondaryMigrationServiceHeartbeatRequest = MelveVia.Grpc.Proto.Services.PublishSecondaryMigrationServiceHeartbeatRequest;
using ResponseStatus = MelveVia.Grpc.Proto.Common.ResponseStatus;
using Status = MelveVia.Grpc.Proto.Enums.Status;
using StopOfficeCoExistenceRequest = MelveVia.Grpc.Proto.Services.StopOfficeCoExistenceRequest;
using ExportMigrationHistoryFromRedisToSqliteRequest = MelveVia.Grpc.Proto.Services.ExportMigrationHistoryFromRedisToSqliteRequest;

namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// A service implementation for handling migration.
/// </summary>
public partial class MigrationServiceImplementation : MigrationServiceBase
{
    #region Methods

	/// <summary>
	/// Entry point for scanning the migration readiness.
	/// </summary>
	public override async Task<ResponseStatus> MigrationReadinessScan(
		MigrationReadinessScanRequest request,
		ServerCallContext context)
	{
		// EnsureArg throws ArgumentNullException here, before ExecuteAsync is reached, so a null
		// request or context never goes through the executer or its error message.
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// The error text comes from StringCache by a numeric key and is built up front, so it is
		// ready if the executer reports a failure of StartMigrationReadinessScanAsync.
		return await this.GetServiceExecuter().ExecuteAsync<MigrationReadinessScanRequest, ResponseStatus>(
			this.StartMigrationReadinessScanAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159026719)));
	}
	/// <summary>
	/// Bulk restarts migration items.
	/// </summary>
	public override async Task<ResponseStatus> BulkRestartMigrationItems(
		BulkRestartMigrationItemsRequest request,
		ServerCallContext context)
	{
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// Same order as the readiness scan: validate, then let the executer run
		// BulkRestartMigrationItemsAsync with its own cached error text.
		return await this.GetServiceExecuter().ExecuteAsync<BulkRestartMigrationItemsRequest, ResponseStatus>(
			this.BulkRestartMigrationItemsAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159026019)));
	}

	/// <summary>
	/// Stops office coexistence.
	/// </summary>
	/// <param name="request">The stop request.</param>
	/// <param name="context">The server call context.</param>
	/// <returns>The response status.</returns>
	public override async Task<ResponseStatus> StopOfficeCoExistence(
		StopOfficeCoExistenceRequest request,
		ServerCallContext context)
	{
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// Each override passes a different cache key, so a failure can be told apart by the
		// message the executer builds.
		return await this.GetServiceExecuter().ExecuteAsync<StopOfficeCoExistenceRequest, ResponseStatus>(
			this.StopOfficeCoExistenceAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159027009)));
	}

	/// <summary>
	/// Publishes a heartbeat of a secondary migration service.
	/// </summary>
	public override async Task<ResponseStatus> PublishSecondaryMigrationServiceHeartbeat(
		PublishSecondaryMigrationServiceHeartbeatRequest request,
		ServerCallContext context)
	{
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// Routes the heartbeat to PublishSecondaryHeartbeatAsync through the executer, which also
		// supplies the ResponseStatus returned to the caller.
		return await this.GetServiceExecuter().ExecuteAsync<PublishSecondaryMigrationServiceHeartbeatRequest, ResponseStatus>(
			this.PublishSecondaryHeartbeatAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159026634)));
	}

	/// <summary>
	/// Gets the data of the active secondary servers.
	/// </summary>
	public override async Task<ActiveSecondaryServersDataResponse> GetActiveSecondaryServersData(
		EmptyRequest request,
		ServerCallContext context)
	{
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// The EmptyRequest is still checked for null and passed on, because ExecuteAsync takes the
		// request as a typed argument.
		return await this.GetServiceExecuter().ExecuteAsync<EmptyRequest, ActiveSecondaryServersDataResponse>(
			this.GetActiveSecondaryServersDataAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159026099)));
	}

	/// <summary>
	/// Gets the default settings of a secondary service.
	/// </summary>
	public override async Task<GetSecondaryServiceSettingsDefaultsResponse> GetSecondaryServiceSettingsDefaults(
		GetSecondaryServiceSettingsDefaultsRequest request,
		ServerCallContext context)
	{
		EnsureArg.IsNotNull(request);
		EnsureArg.IsNotNull(context);

		// Response type differs from the other calls, so both generic arguments are given
		// explicitly to match GetSecondaryServiceSettingsDefaultsAsync.
		return await this.GetServiceExecuter().ExecuteAsync<GetSecondaryServiceSettingsDefaultsRequest, GetSecondaryServiceSettingsDefaultsResponse>(
			this.GetSecondaryServiceSettingsDefaultsAsync,
			request,
			BuildErrorMessage(StringCache.gi(-1159026340)));
	}

	/// <summary>
	/// Gets the process state of a migration.
	/// </summary>
	private async Task<MigrationProcessStateResponse> GetMigrationProcessStateAsync(MigrationRequest request)
	{
		// The state is read synchronously, and the value comes back as returned by the service,
		// without mapping.
		var state = this.primaryMigrationService.GetMigrationProcessState(request.MigrationId);

		// Awaiting a ValueTask built from a value completes at once; it only lets this method keep
		// the Task-returning shape the executer expects.
		return await new ValueTask<MigrationProcessStateResponse>(new MigrationProcessStateResponse
		{
			State = state
		});
	}

	/// <summary>
	/// Publishes a migration state change to the events subscriber.
	/// </summary>
	private async Task<ResponseStatus> PublishStateChangedAsync(PublishStateChangedRequest request)
	{
		// The gRPC request is converted to the event-argument model before it reaches the
		// subscriber.
		var eventArgs = GrpcModelsMapper.FromGrpcModel(request);
		// The subscriber runs inline; if it throws, the exception leaves this method and no
		// success status is built.
		this.eventsSubscriber.OnStateChanged(eventArgs);

		return await new ValueTask<ResponseStatus>(new ResponseStatus
		{
			Status = Status.Success
		});
	}

	/// <summary>
	/// Stops a migration.
	/// </summary>
	private async Task<ResponseStatus> StopMigrationAsync(MigrationRequest request)
	{
		// Success is reported once Stop returns without throwing; this method does not check
		// whether the migration actually ended.
		this.primaryMigrationService.Stop(request.MigrationId);

		return await new ValueTask<ResponseStatus>(new ResponseStatus
		{
			Status = Status.Success
		});
	}

	/// <summary>
	/// Exports the migration history.
	/// </summary>
	private async Task<ResponseStatus> ExportMigrationHistoryAsync(ExportMigrationHistoryFromRedisToSqliteRequest request)
	{
		// The export request is mapped from its gRPC form before it is passed to the service.
		var exportRequest = GrpcModelsMapper.FromGrpcModel(request);
		// The export runs synchronously in the call, so the reply is sent only after it returns.
		this.primaryMigrationService.ExportMigrationHistoryFromRedisToSqlite(exportRequest);

		return await new ValueTask<ResponseStatus>(new ResponseStatus
		{
			Status = Status.Success
		});
	}

	/// <summary>
	/// Saves an OAuth2 token.
	/// </summary>
	private async Task<ResponseStatus> SaveOAuth2TokenAsync(OAuth2SaveRequest request)
	{
		// Customer and migration ids go through the mapper, while the admin email and the JSON
		// text are passed to the service as received.
		this.primaryMigrationService.OAuth2Save(
			GrpcModelsMapper.FromGrpcModel(request.CustomerId),
			GrpcModelsMapper.FromGrpcModel(request.MigrationId),
			request.AdminEmail,
			request.Json);

		// Success is returned once OAuth2Save returns; an exception from it propagates instead of
		// producing a status.
		return await new ValueTask<ResponseStatus>(new ResponseStatus
		{
			Status = Status.Success
		});
	}

	#endregion Methods
}
