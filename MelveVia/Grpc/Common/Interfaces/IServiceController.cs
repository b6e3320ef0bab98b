using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for controlling the migration service instances
    /// </summary>
    public interface IServiceController
    {
        /// <summary>
        /// Starts service instance
        /// </summary>
        void Start();

        /// <summary>
        /// Stops service instance
        /// </summary>
        void Stop();

        /// <summary>
        /// Restart all service instances (primary and secondary)
        /// </summary>
        void Restart();

        /// <summary>
        /// Paging Events Logs (Info Level and above)
        /// </summary>
        /// <param name="nextPageToken">Pass next page token</param>
        /// <param name="maxRecords">Max records</param>
        /// <param name="minLevel">Minimum log level</param>
        /// <returns></returns>
        EventLogsPage GetEventLogs(string nextPageToken, int maxRecords = 50, EventLogLevel minLevel = EventLogLevel.Info);

        /// <summary>
        /// Service Controler will download and install new version
        /// </summary>
        /// <param name="installerUrl">Migration service installer url</param>
        /// <param name="versionToUpgrade">New version</param>
        /// <returns></returns>
        Task Upgrade(string installerUrl, string versionToUpgrade);
    }
}
