using MelveVia.Grpc.Common.Models;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for managing migration readiness scans
    /// </summary>
    public interface IMigrationReadinessScanService
    {
        /// <summary>
        /// Start is asynchronous and Stop is synchronous, so a stop may be sent while a start is
        /// still running.
        /// </summary>
        Task Start(MigrationReadinessScanRequest request);

        void Stop(MigrationReadinessScanRequest request);
    }
}
