using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represends a service for sending migration readiness event over self-hosted WCF service
    /// </summary>
    public interface IMigrationReadinessEventResolver
    {
        /// <summary>
        /// Sent when a readiness scan completes; PollingScan carries progress while the scan is
        /// running.
        /// </summary>
        void CompletedScan(PublishCompleteMigrationReadinessScanRequest request);

        void PollingScan(PublishPollingMigrationReadinessScanRequest request);
    }
}
