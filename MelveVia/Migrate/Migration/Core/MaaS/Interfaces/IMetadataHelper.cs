/*
 * Async lookups of statistics details by domain and id and of job-completed metadata with optional
 * tracking data, plus a synchronous read of common attributes.
 */
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.MaaS.Interfaces
{
    public interface IMetadataHelper
    {
        Task<MetadataStatisticsDetails> GetStatisticsDetailsAsync(string domain, string id);
        Task<JobCompletedMetadata> GetMetadataAttributesAsync(string id, MigrationCompletedTrackingMetadata trackingData = null, string defaultPublisher = null);
        CommonAttributesMetadata GetMetadataAttributes();
    }
}
