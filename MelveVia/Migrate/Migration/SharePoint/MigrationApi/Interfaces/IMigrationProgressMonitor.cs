using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// Watches submitted import jobs and reports their progress.
    /// </summary>
    public interface IMigrationProgressMonitor
    {
        /// <summary>
        /// The force flag allows initialising again when a monitor is already set up.
        /// </summary>
        void Initialise(string message = "Initialise Migration Progress Monitor", bool force = false);

        void ThrowIfError();

        /// <summary>
        /// Stops monitoring; jobs still tracked are not waited for afterwards.
        /// </summary>
        void CancelMonitoring();

        /// <summary>
        /// Tracks a job ID so we can query for its status.
        /// </summary>
        /// <param name="jobId">The job ID to track.</param>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        void TrackJob(Guid jobId, string siteUrl);

        /// <summary>
        /// Waits for all tracked jobs to complete or fail.
        /// </summary>
        /// <param name="timeout">Maximum time to wait.</param>
        /// <returns>True if all jobs completed, false if timed out.</returns>
        bool WaitForTrackedJobsToComplete(TimeSpan timeout);

        /// <summary>
        /// Gets all currently tracked job IDs.
        /// </summary>
        IReadOnlyCollection<Guid> GetTrackedJobIds();
    }
}
