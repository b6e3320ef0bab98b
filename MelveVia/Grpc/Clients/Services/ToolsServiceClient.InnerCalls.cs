/*
 * Each private Inner method makes one blocking gRPC call on _client with the shared CallOptions.
 * It converts the request with ToGrpcModel, calls the matching RPC and, where a result is
 * expected, maps the reply back with FromGrpcModel. The three delete calls for archived projects,
 * config batches and migration reports discard their reply. The only way they report anything is
 * through an exception from the call.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;
using System.Collections.Generic;
using DeleteMigrationReportRequest = MelveVia.Grpc.Common.Models.DeleteMigrationReportRequest;

namespace MelveVia.Grpc.Clients.Services
{
	public partial class ToolsServiceClient
	{
		private ActionResult<DeleteMigrationHistoryResult> ClearHistoryInner(ClearHistoryRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			// FromGrpcModel wraps the mapped history result in an ActionResult, so the caller
			// never sees the raw proto reply.
			return _client.ClearMigrationHistory(grpcRequest, CallOptions).FromGrpcModel();
		}

		private void DeleteArchivedProjectInner(DeleteArchivedProjectEvent request)
		{
			var grpcRequest = request.ToGrpcModel();
			// The reply is ignored, so the caller gets no value to check.
			_client.DeleteArchivedProject(grpcRequest, CallOptions);
		}

		private void DeleteConfigBatchInner(DeleteConfigBatchEvent request)
		{
			var grpcRequest = request.ToGrpcModel();
			_client.DeleteConfigBatch(grpcRequest, CallOptions);
		}

		private void DeleteMigrationReportInner(DeleteMigrationReportRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			_client.DeleteMigrationReport(grpcRequest, CallOptions);
		}

		private ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpacesInner(DeleteGoogleSpaceRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			return _client.DeleteGoogleSpaces(grpcRequest, CallOptions).FromGrpcModel();
		}

		private ActionResult<List<string>> GetImapFoldersInner(BaseToolsRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			return _client.GetImapFolders(grpcRequest, CallOptions).FromGrpcModel();
		}

		/// <summary>
		/// Unlike the other calls with results, this one returns the mapped response type itself
		/// rather than an ActionResult.
		/// </summary>
		private EnableCentralisedLoggingResponse EnableCentralisedLoggingInner(EnableCentralisedLoggingRequest request)
		{
			var grpcRequest = request.ToGrpcModel();
			return _client.EnableCentralisedLogging(grpcRequest, CallOptions).FromGrpcModel();
		}
	}
}
