/*
 * Declares what a controller needs for remote migration machines: listing connections and batches,
 * downloading logs, trace logs and RDC files as MVC results, managing the centralised logging
 * connection, and reading a secondary service's state by machine name.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IRemoteConnectionHelper
{
    Task<GetRemoteConnectionsResponse> GetRemoteConnections(GetRemoteConnectionsRequest request);
    ProjectBatchesResponse GetProjectBatches();
    List<DropdownItemDto> GetConfigBatches(Guid projectId);
    /// <summary>
    /// configurationId defaults to null, so callers may leave it out when a log download is not
    /// tied to a configuration.
    /// </summary>
    Task<ActionResult> DownloadLogs(LogType type, string machineName, Guid? configurationId = null);
    Task<ActionResult> DownloadUserTraceLogs(
        string machineName,
        string exportUserId,
        Guid configurationId,
        bool parallelMigrationMode,
        ParallelMigrationType parallelMigrationType);
    FileStreamResult DownloadRdc(string machineName);

    CloudLoggingConnectionResponse GetCentralisedLoggingConnection();
    void DeleteCentralisedLoggingConnection(int connectionId);
    CloudLoggingConnectionResponse EnableCentralisedLogging(bool enabled);
    Task<SecondaryServiceStateResponse> GetSecondaryServiceState(string machineName);
}
