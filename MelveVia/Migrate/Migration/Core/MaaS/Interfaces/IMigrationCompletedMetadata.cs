using MelveVia.Migrate.Migration.Core.MaaS.Models;
using System;

namespace MelveVia.Migrate.Migration.Core.MaaS.Interfaces
{
    /// <summary>
    /// Describes a completed migration job for publishing.
    /// </summary>
    public interface IMigrationCompletedMetadata
    {
        string Id { get; }
        MigrationState State { get; }
        string StateDetails { get; }
        MigrationFailureReason FailureReason { get; }
        DateTime CompletedOnDateTimeUtc { get; }
        MetadataStatisticsDetails Details { get; set; }
        MigrationJobType JobType { get; set; }
        /// <summary>
        /// The comment notes that IsTeamDrive is known only on import, so it is used to match
        /// export jobs with import jobs.
        /// </summary>
        bool IsTeamDrive { get; set; } //we don't know it for Export (only for Import) so it helps to match Export/Import jobs in Looker
        string ToJson();
        (string topicName, string defaultPublisherServiceEmail) PubSubTopicSettings { get; }
    }
}
