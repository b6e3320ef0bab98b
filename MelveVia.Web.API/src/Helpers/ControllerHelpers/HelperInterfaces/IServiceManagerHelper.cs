/*
 * Declares control of migration services on remote machines: listing them by request, stopping,
 * starting, restarting or upgrading one by machine name, and reading event logs one EventLogsPage
 * at a time.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IServiceManagerHelper
{
    GetMigrationServicesResponse GetMigrationServices(GetMigrationServicesRequest request);
    Task StopMigrationService(string machineName);
    Task StartMigrationService(string machineName);
    Task RestartMigrationService(string machineName);
    Task<EventLogsPage> GetEventLogs(GetEventLogsRequest request);
    Task UpgradeMigrationService(string machineName);
}
