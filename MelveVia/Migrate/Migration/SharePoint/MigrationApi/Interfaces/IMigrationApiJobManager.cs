using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// The migration api job manager.
    /// </summary>
    public interface IMigrationApiJobManager
    {
        /// <summary>
        /// The process existing jobs.
        /// </summary>
        void ProcessExistingJobs();

        /// <summary>
        /// The delete saved job.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        void DeleteSavedJob(string jobId);

        /// <summary>
        /// The remove job key.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        void RemoveJobKey(Guid jobId);

        /// <summary>
        /// The remove job.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        void RemoveJob(Guid jobId);

        /// <summary>
        /// The add or update job log file.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        void AddOrUpdateJobLogFile(Guid id, string fileName);

        /// <summary>
        /// The clear job logs.
        /// </summary>
        void ClearJobLogs();

        /// <summary>
        /// The clear job keys.
        /// </summary>
        void ClearJobKeys();

        /// <summary>
        /// The try get job container info.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        /// <param name="provisionedMigrationContainersInfo">
        /// The provisioned migration containers info.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool TryGetJobContainerInfo(
            Guid jobId,
            out IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo);

        /// <summary>
        /// The clear job container info.
        /// </summary>
        void ClearJobContainerInfo();

        /// <summary>
        /// The try add.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        /// <param name="provisionedMigrationContainersInfo">
        /// The provisioned migration containers info.
        /// </param>
        void TryAdd(Guid jobId, IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo);

        /// <summary>
        /// The is empty.
        /// </summary>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool IsEmpty(out int count);

        /// <summary>
        /// Gets all provisioned containers that haven't been uploaded/closed yet.
        /// Used to complete pending jobs when migration-complete is called.
        /// </summary>
        IReadOnlyCollection<Guid> GetPendingJobIds();

        /// <summary>
        /// The try get job key.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        /// <param name="encryptionKey">
        /// The encryption key.
        /// </param>
        void TryGetJobKey(Guid jobId, out string encryptionKey);

        /// <summary>
        /// The throw if error.
        /// </summary>
        void ThrowIfError();

        /// <summary>
        /// Finalise container queue.
        /// </summary>
        void Close(Action checkExceptions);

        /// <summary>
        /// The initialise.
        /// </summary>
        /// <param name="manifestBuilder">
        /// The manifest builder.
        /// </param>
        /// <param name="migrationProgressMonitor">
        /// The migration progress monitor.
        /// </param>
        /// <param name="migrationApiConfiguration">
        /// The migration api configuration.
        /// </param>
        /// <param name="isFolder">
        /// The is folder.
        /// </param>
        /// <param name="userType">
        /// The user type.
        /// </param>
        /// <param name="userId">
        /// The user id.
        /// </param>
        void Initialise(
            [NotNull] IMigrationApiManifestBuilder manifestBuilder,
            [NotNull] IMigrationProgressMonitor migrationProgressMonitor,
            [NotNull] IMigrationApiConfiguration migrationApiConfiguration,
            bool isFolder,
            UserType userType,
            string userId);

        /// <summary>
        /// The add.
        /// </summary>
        /// <param name="containersInfo">
        /// The containers info.
        /// </param>
        void Add(
            IProvisionedMigrationContainersInfo containersInfo);

        /// <summary>
        /// Cancel queue jobs in anticipation of shutdown, returning before processing is complete.
        /// </summary>
        void CancelQueueJobCreator();

        /// <summary>
        /// The try get job log file.
        /// </summary>
        /// <param name="jobId">
        /// The job id.
        /// </param>
        /// <param name="logFilesFromQueue">
        /// The log files from queue.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool TryGetJobLogFile(Guid jobId, out ConcurrentHashSet<string> logFilesFromQueue);

        /// <summary>
        /// Resubmits a failed job's Azure containers back to the migration queue.
        /// </summary>
        /// <param name="failedJobId">The job ID of the failed job to retry.</param>
        /// <param name="siteUrl">The site URL to migrate to.</param>
        /// <returns>The new job ID for the retried submission.</returns>
        Guid RetryFailedJob(Guid failedJobId, string siteUrl);
    }
}
