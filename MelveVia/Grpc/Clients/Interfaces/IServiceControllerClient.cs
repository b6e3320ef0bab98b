/*
 * Declares lifecycle control of a service (stop, start, restart, upgrade from an installer URL)
 * plus token-paged event log reads, by default 50 records from level Info.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IServiceControllerClient
{
    Task Stop();

    Task Start();

    Task Restart();

    Task<EventLogsPage> GetEventLogs(string nextPageToken, int maxRecords = 50, EventLogLevel minLevel = EventLogLevel.Info);

    Task Upgrade(string installerUrl, string versionToUpgrade);
}
